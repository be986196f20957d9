/*
 * One log output. It receives traces, events and exceptions with a level and prepared property and
 * metric dictionaries, starts its own tracking objects for operations and dependencies, and
 * flushes.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// LogFilter is nullable, so an output may carry no level filter of its own.
        /// </summary>
        LogLevel? LogFilter { get; }

        void Trace(LogLevel logLevel, string message, IDictionary<string, string> properties);
        void Event(LogLevel logLevel, string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics);
        void Exception(LogLevel logLevel, string message, System.Exception exc, IDictionary<string, string> properties, IDictionary<string, double> metrics);

        ILoggerOperation StartOperation(ILogOperation logOperation);
        ILoggerOperation StartDependency(ILogDependency logDependency);

        void Flush();
    }
}
