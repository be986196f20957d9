using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Interface that can be implemented to allow lazy activation of options.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This interface allows derived components to support the concept of
	/// delayed activation of properties. Components such as <see cref="log4net.Layout.IRawLayout"/>,
	/// <see cref="log4net.Appender.IAppender"/>, and <see cref="log4net.Filter.IFilter"/>
	/// can all exhibit delayed acting behavior.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IOptionHandler
	{
		/// <summary>
		/// Initialize the component
		/// </summary>
		/// <remarks>
		/// <para>
		/// Components that depend on their configured properties should wait until
		/// <see cref="IOptionHandler.ActivateOptions()"/> is called before performing any
		/// actions that use those properties.
		/// </para>
		/// </remarks>
		void ActivateOptions();
	}
}
