using System;
using System.Runtime.InteropServices;

namespace log4net.Util
{
	/// <summary>
	/// Delegate used to handle log4net internal debug logging.
	/// </summary>
	/// <param name="source">The is no context associated with log4net debug logging.
	/// If required use <see cref="System.Threading.Thread.CurrentThread"/>.</param>
	/// <param name="e">The log received event containing the source and message.</param>
	/// <remarks>
	/// <para>
	/// Reports log messages that are logged internally within log4net.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public delegate void LogReceivedEventHandler(object source, LogReceivedEventArgs e);
}
