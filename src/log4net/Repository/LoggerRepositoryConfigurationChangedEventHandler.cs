using System;
using System.Runtime.InteropServices;

namespace log4net.Repository
{
	/// <summary>
	/// Handler for the ConfigurationChanged event.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Delegate used to handle ConfigurationChanged event notifications from a
	/// <see cref="ILoggerRepository"/> object.
	/// </para>
	/// <para>
	/// Because the delegate type is in the log4net.Repository namespace, any type safe
	/// language should be able to infer the correct namespace to use even though
	/// we do not import it here.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public delegate void LoggerRepositoryConfigurationChangedEventHandler(object sender, EventArgs e);
}
