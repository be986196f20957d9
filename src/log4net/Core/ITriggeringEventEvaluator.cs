using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Test if an <see cref="LoggingEvent"/> would trigger action.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementations of this interface can be on <see cref="log4net.Core.LoggingEvent"/>
	/// to determine if appenders with triggering policies would log.
	/// </para>
	/// </remarks>
	/// <seealso cref="log4net.Appender.IAppender"/>
	[ComVisible(false)]
	public interface ITriggeringEventEvaluator
	{
		/// <summary>
		/// Is this <paramref name="loggingEvent"/> the triggering event?
		/// </summary>
		/// <param name="loggingEvent">The event to check</param>
		/// <returns>This method returns <c>true</c>, if the event triggers
		/// action, otherwise it returns <c>false</c></returns>
		/// <remarks>
		/// <para>
		/// This method returns <c>true</c>, if the loggingEvent is the triggering event.
		/// </para>
		/// </remarks>
		bool IsTriggeringEvent(
			LoggingEvent loggingEvent);
	}
}
