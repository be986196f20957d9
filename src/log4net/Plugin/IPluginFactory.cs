using System.Runtime.InteropServices;

namespace log4net.Plugin
{
	/// <summary>
	/// Creates plugin objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implement this interface to create new instances of <see cref="IPlugin"/>.
	/// </para>
	/// <para>
	/// An instance of this interface can be specified in the <see cref="PluginAttribute"/>.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IPluginFactory
	{
		/// <summary>
		/// Creates the plugin object.
		/// </summary>
		/// <returns>The new <see cref="IPlugin"/> instance.</returns>
		/// <remarks>
		/// <para>
		/// Create and return a new plugin instance.
		/// </para>
		/// </remarks>
		IPlugin CreatePlugin();
	}
}
