using System.Runtime.InteropServices;

using log4net.Core;

namespace log4net.Appender
{
	/// <summary>
	/// Implement this interface for your own strategies for printing log statements.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementors should consider extending the <see cref="AppenderSkeleton"/> 
	/// class which provides a default implementation of this interface.
	/// </para>
	/// <para>
	/// Appenders can also implement the <see cref="IOptionHandler"/> interface. Therefore 
	/// they would require that the <see cref="IOptionHandler.ActivateOptions"/> method
	/// be called after the appenders properties have been configured.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IAppender
	{
		/// <summary>
		/// Gets or sets the name of this appender.
		/// </summary>
		/// <value>The name of the appender.</value>
		/// <remarks>
		/// <para>The name uniquely identifies the appender.</para>
		/// </remarks>
		string Name { get; set; }
		
		/// <summary>
		/// Close this appender instance. The appender cannot be used after Close has been called.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Releases any resources held by the appender.
		/// </para>
		/// </remarks>
		void Close();
		
		/// <summary>
		/// Log the logging event in Appender specific way.
		/// </summary>
		/// <param name="loggingEvent">The event to log</param>
		/// <remarks>
		/// <para>
		/// This method is called to log a message into this appender.
		/// </para>
		/// </remarks>
		void DoAppend(LoggingEvent loggingEvent);
	}
}
