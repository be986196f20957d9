using System.Runtime.InteropServices;

using log4net.Util;
using log4net.Core;

namespace log4net.Layout
{
	/// <summary>
	/// Interface for raw layout objects
	/// </summary>
	/// <remarks>
	/// <para>
	/// Interface used to format a <see cref="LoggingEvent"/>
	/// to an output writer.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface ILayout
	{
		/// <summary>
		/// Implement this method to create your own layout format.
		/// </summary>
		/// <param name="writer">The <see cref="System.IO.TextWriter"/> to write the formatted event to</param>
		/// <param name="loggingEvent">The event to format</param>
		/// <remarks>
		/// <para>
		/// This method is called by an appender to format
		/// the <paramref name="loggingEvent"/> as text and output to a writer.
		/// </para>
		/// <para>
		/// If the caller does not have a <see cref="System.IO.TextWriter"/> and
		/// prefers the event to be formatted as a <see cref="string"/>
		/// then the following helper method can be used to render the
		/// event to the layout.
		/// </para>
		/// <para>
		/// <see cref="Layout2TextWriter"/>.
		/// </para>
		/// </remarks>
		void Format(System.IO.TextWriter writer, LoggingEvent loggingEvent);

		/// <summary>
		/// The content type output by this layout. 
		/// </summary>
		/// <value>The content type</value>
		/// <remarks>
		/// <para>
		/// The content type output by this layout. 
		/// </para>
		/// </remarks>
		string ContentType { get; }

		/// <summary>
		/// The header for the layout format.
		/// </summary>
		/// <value>The layout header</value>
		/// <remarks>
		/// <para>
		/// The Header text will be appended before any logging events
		/// are formatted and appended.
		/// </para>
		/// </remarks>
		string Header { get; }

		/// <summary>
		/// The footer for the layout format.
		/// </summary>
		/// <value>The layout footer</value>
		/// <remarks>
		/// <para>
		/// The Footer text will be appended after all the logging events
		/// have been formatted and appended.
		/// </para>
		/// </remarks>
		string Footer { get; }
		
		/// <summary>
		/// Flag indicating if this layout handle exceptions
		/// </summary>
		/// <value><c>false</c> if this layout handles exceptions</value>
		/// <remarks>
		/// <para>
		/// Flag indicating if this layout handle exceptions themselves.
		/// If this flag is <c>false</c> then the appender should handle exceptions.
		/// </para>
		/// </remarks>
		bool IgnoresException { get; }
	}

	/// <summary>
	/// Interface to be implemented by layout objects that wish
	/// to expose the raw log event objects to the appender
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementors of this interface will cause the Log4net appenders to 
	/// call the <see cref="Format"/> method passing in a <see cref="LoggingEvent"/>
	/// instance. The layout must return an object.
    /// </para>
    /// <para>
    /// For example <see cref="log4net.Appender.AdoNetAppender"/> will expose
    /// the logging events to the appender using this interface rather 
    /// than implicating flattening the event to a string.
	/// </para>
	/// </remarks>
	[Util.TypeConverters.TypeConverter(typeof(RawLayoutConverter))]
	[ComVisible(false)]
	public interface IRawLayout
	{
		/// <summary>
		/// Formats the event as an object.
		/// </summary>
		/// <param name="loggingEvent">The event to format</param>
		/// <returns>returns the formatted event as an object</returns>
		/// <remarks>
		/// <para>
		/// This method is called by an appender to format
		/// the <paramref name="loggingEvent"/> into an object.
		/// </para>
		/// <para>
		/// Where the <see cref="ILayout"/> interface causes the
		/// appender to receive a formatted string, the <see cref="IRawLayout"/>
		/// causes the appender to receive an object. The type of
		/// the object is defined by the <see cref="IRawLayout"/>
		/// implementation.
		/// </para>
		/// </remarks>
		object Format(LoggingEvent loggingEvent);
	}
}
