/*
 * Turns each trace line written to it into an Error-level log entry that wraps the text in a
 * private exception type and tags it with a fresh identifier. Write discards its text, so only
 * WriteLine produces output.
 */
using System;
using System.Diagnostics;

namespace Welneza.Rpc.Logging
{
    public class LoggingTraceListener : TraceListener
    {
        private readonly ILogConfiguration _logConfiguration;

        public LoggingTraceListener(ILogConfiguration logConfiguration)
        {
            _logConfiguration = logConfiguration;
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            // Chooses the LogContext constructor by whether LogContext.Current is set; the
            // configuration passed in is used only when it is not.
            using (var context = (LogContext.Current != null) ? new LogContext() : new LogContext(_logConfiguration))
            {
                // Format "N" gives 32 hex digits with no hyphens.
                context.Add("NullContextId", Guid.NewGuid().ToString("N"));
                context.Exception(LogLevel.Error, "binding error", new BindingException(message), null);
            }
        }

        private class BindingException : Exception
        {
            public BindingException(string message) : base(message)
            {
            }
        }
    }
}
