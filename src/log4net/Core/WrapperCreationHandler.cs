using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Delegate used to handle creation of new wrappers.
	/// </summary>
	/// <param name="logger">The logger to wrap in a wrapper.</param>
	/// <returns>The wrapper around the logger <paramref name="logger"/>.</returns>
	/// <remarks>
	/// <para>
	/// This delegate is called to create a new wrapper instance to wrap 
	/// <paramref name="logger" />.
	/// </para>
	/// <para>
	/// This delegate can be used with the <see cref="LoggerManager.RegisterWrapperCreator"/>
	/// method to supply a custom <see cref="ILoggerWrapper"/>.
	/// </para>
	/// <para>
	/// Because the delegate type is in the log4net.Core namespace, any type safe
	/// language should be able to infer the correct namespace to use even though
	/// we do not import it here.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public delegate ILoggerWrapper WrapperCreationHandler(ILogger logger);
}
