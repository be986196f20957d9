/*
 * Exception whose properties are resolved when it is constructed: LogContext.Current's effective
 * properties merged with the extras, or just the extras when there is no context.
 * LogContext.Exception logs these properties.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public class LogException : Exception
    {
        public IDictionary<string, string> Properties { get; }

        public LogException(string message = null, Exception innerException = null, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false) : base(message, innerException)
        {
            Properties = LogContext.Current?.GetEffectiveProperties(extraProperties, skipDefaultProperties) ?? extraProperties;
        }
    }
}
