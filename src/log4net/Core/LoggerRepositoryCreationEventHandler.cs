using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// The delegate to use for handling ILoggerRepository creation events.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">Event args.</param>
	/// <remarks>
	/// <para>
	/// Because the delegate type is in the log4net.Core namespace, any type safe
	/// language should be able to infer the correct namespace to use even though
	/// we do not import it here.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public delegate void LoggerRepositoryCreationEventHandler(object sender, LoggerRepositoryCreationEventArgs e);
}
