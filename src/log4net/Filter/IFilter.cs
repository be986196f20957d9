using System.Runtime.InteropServices;

using log4net.Core;

namespace log4net.Filter
{
	/// <summary>
	/// Decide if a logging event should be logged through an <see cref="log4net.Appender.IAppender" />.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A filter can be include in the filter chain of an 
	/// <see cref="log4net.Appender.IAppender" />.</para>
	/// <para>
	/// The filter is called via the <see cref="Decide"/> method.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IFilter : IOptionHandler
	{
		/// <summary>
		/// Decide if the <see cref="LoggingEvent"/> should be logged through an <see cref="log4net.Appender.IAppender" />.
		/// </summary>
		/// <param name="loggingEvent">The <see cref="LoggingEvent"/> to decide upon.</param>
		/// <returns>The decision of the filter.</returns>
		/// <remarks>
		/// <para>
		/// If the decision is <see cref="FilterDecision.Deny"/>, then the event will be 
		/// dropped. If the decision is <see cref="FilterDecision.Neutral"/>, then the next
		/// filter, if any, will be invoked. If the decision is <see cref="FilterDecision.Accept"/> then
		/// the event will be logged without consulting with other filters in the chain.
		/// </para>
		/// </remarks>
		FilterDecision Decide(LoggingEvent loggingEvent);

		/// <summary>
		/// Property to get and set the next filter
		/// </summary>
		/// <remarks>
		/// <para>
		/// Filters are typically composed into chains. This property allows the next filter in
		/// the chain to be accessed.
		/// </para>
		/// </remarks>
		IFilter Next {get; set; }
	}
}
