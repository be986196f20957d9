using System;
using System.Runtime.InteropServices;

using log4net.Repository;

namespace log4net.Core
{
	/// <summary>
	/// Interface that all loggers implement.
	/// </summary>
	/// <remarks>
	/// <para>
	/// A logger generates logging events and tests whether
	/// a given <see cref="Level"/> is enabled.
	/// </para>
	/// </remarks>
	/// <seealso cref="ILoggerWrapper"/>
	[ComVisible(false)]
	public interface ILogger
	{
		#region Properties

		/// <summary>
		/// Gets the name of the logger.
		/// </summary>
		string Name { get; }

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// This generic form is intended to be used by wrappers.
		/// </summary>
		/// <param name="callerStackBoundaryDeclaringType">The declaring type of the method that is
		/// the stack boundary into the logging system for this call.</param>
		/// <param name="level">The level of the message to be logged.</param>
		/// <param name="message">The message object to log.</param>
		/// <param name="exception">The exception to log, including its stack trace.</param>
		/// <remarks>
		/// <para>
		/// Generate a logging event for the specified <paramref name="level"/> using
		/// the <paramref name="message"/> and <paramref name="exception"/>.
		/// </para>
		/// <para>
		/// This method must not throw any exception to the caller.
		/// </para>
		/// </remarks>
		void Log(Type callerStackBoundaryDeclaringType, Level level, object message, Exception exception);

		/// <summary>
		/// This is the most generic printing method. Generates a logging event 
        /// for the specified <paramref name="logEvent"/>.
		/// </summary>
		/// <param name="logEvent">The event being logged.</param>
		/// <remarks>
		/// <para>
        /// Generate a logging event for the specified <paramref name="logEvent"/>.
		/// </para>
        /// <para>
        /// This method must not throw any exception to the caller.
        /// </para>
		/// </remarks>
		void Log(LoggingEvent logEvent);

		/// <summary>
        /// Checks if this logger is enabled for a given <see cref="Level"/> passed as parameter.
        /// </summary>
        /// <param name="level">The level to check.</param>
        /// <returns>
        /// <c>true</c> if this logger is enabled for <c>level</c>, otherwise <c>false</c>.
        /// </returns>
		/// <remarks>
        /// <para> 
        /// Test if this logger is going to log events of the specified <paramref name="level"/>.
        /// </para>
		/// <para>
		/// This method must not throw any exception to the caller.
		/// </para>
		/// </remarks>
		bool IsEnabledFor(Level level);

		/// <summary>
		/// Gets the <see cref="ILoggerRepository"/> where this
		/// <c>Logger</c> instance is attached to.
		/// </summary>
		/// <value>The <see cref="ILoggerRepository"/> that this logger belongs to.</value>
		/// <remarks>
		/// <para>
		/// Gets the <see cref="ILoggerRepository"/> where this
		/// <c>Logger</c> instance is attached to.
		/// </para>
		/// </remarks>
		ILoggerRepository Repository{ get; }
		
		#endregion Public Methods
	}
}
