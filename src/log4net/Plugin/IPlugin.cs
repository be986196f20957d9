using System.Runtime.InteropServices;

using log4net.Repository;

namespace log4net.Plugin
{
	/// <summary>
	/// Base interface for all plugins.
	/// </summary>
	/// <remarks>
	/// <para>
	/// See <see cref="LoggerRepositoryPluginSkeleton"/> for an example
	/// implementation of this interface that can be inherited from.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IPlugin
	{
		/// <summary>
		/// Gets the name of the plugin.
		/// </summary>
		string Name {get; }
	
		/// <summary>
		/// Attaches the plugin to the specified <see cref="ILoggerRepository"/>.
		/// </summary>
		/// <param name="repository">The <see cref="ILoggerRepository"/> that this plugin should be attached to.</param>
		/// <remarks>
		/// <para>
		/// A plugin may only be attached to a single repository.
		/// </para>
		/// <para>
		/// This method is called when the plugin is attached to the repository.
		/// </para>
		/// </remarks>
		void Attach(ILoggerRepository repository);
		
		/// <summary>
		/// Called when the plugin is to shutdown.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When a <see cref="ILoggerRepository"/> is shutdown it will
		/// call shutdown on any attached plugins. This method is to be
		/// implemented by the plugin to perform plugin specific shutdown actions.
		/// </para>
		/// </remarks>
		void Shutdown();
	}
}
