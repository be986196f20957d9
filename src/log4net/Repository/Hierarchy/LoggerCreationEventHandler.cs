using System.Runtime.InteropServices;

namespace log4net.Repository.Hierarchy
{
	/// <summary>
	/// The delegate to use for handling logger creation event notifications.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The delegate to use for handling <see cref="Hierarchy.LoggerCreationEventArgs"/>
	/// events thrown by the <see cref="Hierarchy.Hierarchy"/>.
	/// </para>
	/// <para>
	/// Because the delegate type is in the log4net.Repository.Hierarchy namespace, any type safe
	/// language should be able to infer the correct namespace to use even though
	/// we do not import it here.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public delegate void LoggerCreationEventHandler(object sender, LoggerCreationEventArgs e);
}
