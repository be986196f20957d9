/*
 * Shortcut overloads that log an exception through a log context, using the exception's own
 * message when no message is given; the operation overloads also mark the operation failed.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public static class LogContextExtensions
    {
        public static void Exception(this LogContext logContext, LogLevel logLevel, Exception exc, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null)
        {
            logContext.Exception(logLevel, exc.Message, exc, extraProperties, skipDefaultProperties, metrics);
        }

        public static void Fail(this ILogOperation operation, LogLevel logLevel, Exception exc, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null)
        {
            operation.LogContext.Exception(logLevel, exc.Message, exc, extraProperties, skipDefaultProperties, metrics);
            // The exception is logged before the failure is recorded, and the failure reason is
            // always the fixed text "exception" rather than the message.
            operation.Fail("exception");
        }

        /// <summary>
        /// Same as above, but with a caller-supplied log message instead of the exception's own.
        /// </summary>
        public static void Fail(this ILogOperation operation, LogLevel logLevel, string message, Exception exc, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null)
        {
            operation.LogContext.Exception(logLevel, message, exc, extraProperties, skipDefaultProperties, metrics);
            operation.Fail("exception");
        }
    }
}
