using System;
using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Appenders may delegate their error handling to implementors of this interface.
	/// </summary>
	/// <remarks>
	/// <para>
	/// All logging appenders can have an associated error handler. 
	/// When a logging appender encounters a problem while writing a log entry it 
	/// delegates the error handling to its error handler.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IErrorHandler
	{
		/// <summary>
		/// Handles the error and information about the error condition.
		/// </summary>
		/// <param name="message">The message which describes the error.</param>
		/// <param name="e">
		/// The exception which was thrown while attempting the append
		/// the log event, or <c>null</c> if no exception was thrown.
		/// </param>
		/// <param name="errorCode">The <see cref="ErrorCode"/> code of the error.</param>
		/// <remarks>
		/// <para>
		/// This method is called when an error occurs while appending a log event. 
		/// </para>
		/// </remarks>
		void Error(string message, Exception e, ErrorCode errorCode);
		
		/// <summary>
		/// Handles the error and information about the error condition.
		/// </summary>
		/// <param name="message">The message which describes the error.</param>
		/// <param name="e">
		/// The exception which was thrown while attempting the append
		/// the log event, or <c>null</c> if no exception was thrown.
		/// </param>
		/// <remarks>
		/// <para>
		/// This method is called when an error occurs while appending a log event. 
		/// </para>
		/// </remarks>
		void Error(string message, Exception e);

		/// <summary>
		/// Handles the error and information about the error condition.
		/// </summary>
		/// <param name="message">The message which describes the error.</param>
		/// <remarks>
		/// <para>
		/// This method is called when an error occurs while appending a log event. 
		/// </para>
		/// </remarks>
		void Error(string message);
	}
}
