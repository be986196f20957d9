using System.Runtime.InteropServices;

using log4net.Core;

namespace log4net.Appender
{
	/// <summary>
	/// Interface implemented by appenders that support aggregation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Appenders that implement this interface are aggregatable and
	/// are able to combine multiple <see cref="LoggingEvent"/> objects
	/// into a single output without appearing to repeat values for common
	/// fields. This interface assumes that all logging fields in
	/// consecutive <see cref="LoggingEvent"/> objects to be aggregated are the
	/// same, therefore only values from the first <see cref="LoggingEvent"/>
	/// are used.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IBulkAppender : IAppender
	{
		/// <summary>
		/// Log multiple logging events to a writer in an aggregated appender specific way.
		/// </summary>
		/// <param name="loggingEvents">the events to log</param>
		/// <remarks>
		/// <para>
		/// This method is called to log an array of events into this appender. All the
		/// events in the array are from the same connected context. An appender can decide
		/// how to interpret this.
		/// </para>
		/// </remarks>
		void DoAppend(LoggingEvent[] loggingEvents);
	}
}
