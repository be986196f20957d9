/*
 * Writes log records and operation results as plain text to standard output. Trace, Event and
 * Exception all go through one formatter that prints the message with its level, then optional
 * lines for properties, metrics and the exception. StartOperation and StartDependency print a
 * start line at once and return a private handle that prints a single finish record when Success
 * or Fail is first called. LogFilter is only stored here; LogContext reads it when choosing which
 * loggers get a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welneza.Rpc.Logging
{
    public class ConsoleLogger : ILogger
    {
        public LogLevel? LogFilter { get; set; }

        public void Trace(LogLevel logLevel, string message, IDictionary<string, string> properties)
        {
            InternalLog(logLevel, message, properties, null, null);
        }

        public void Event(LogLevel logLevel, string eventName, IDictionary<string, string> properties,
                          IDictionary<string, double> metrics)
        {
            // Events reuse the trace format, and the only marker is the prefix, e.g. "EVENT: Login
            // (Information)".
            InternalLog(logLevel, "EVENT: " + eventName, properties, metrics, null);
        }

        public void Exception(LogLevel logLevel, string message, Exception exc, IDictionary<string, string> properties,
                              IDictionary<string, double> metrics)
        {
            InternalLog(logLevel, message, properties, metrics, exc);
        }

        public ILoggerOperation StartOperation(ILogOperation logOperation)
        {
            Console.WriteLine("Starting operation: " + logOperation.OperationName);
            return new ConsoleOperation("operation", logOperation.OperationName);
        }

        public ILoggerOperation StartDependency(ILogDependency logDependency)
        {
            var name = logDependency.Type + ":" + logDependency.Name;
            Console.WriteLine("Starting dependency " + name);
            return new ConsoleOperation("dependency", name);
        }

        /// <summary>
        /// Left empty because this class keeps no buffer of its own.
        /// </summary>
        public void Flush()
        {
        }

        private static void InternalLog(LogLevel logLevel, string message, IDictionary<string, string> properties,
                                        IDictionary<string, double> metrics, Exception exc)
        {
            // The first line is always the message followed by its level, e.g. "Saved (Warning)".
            // The detail lines below are skipped when their input is null or empty.
            Console.WriteLine($"{message} ({logLevel})");
            if (properties != null && properties.Any())
            {
                // All properties go on one line with quoted values, e.g. "- Properties: region:
                // 'west', id: '7'".
                Console.WriteLine("- Properties: " + string.Join(", ", properties.Select(p => p.Key + ": '" + p.Value + "'")));
            }
            if (metrics != null && metrics.Any())
            {
                Console.WriteLine("- Metrics: " + string.Join(", ", metrics.Select(p => $"{p.Key}: {p.Value}")));
            }
            if (exc != null)
            {
                // The exception's ToString is used, so its type, message and stack trace appear in
                // the output.
                Console.WriteLine($"- Exception: {exc}");
            }
        }

        public override string ToString()
        {
            return "ConsoleLogger";
        }

        /// <summary>
        /// Per-operation handle that holds only its type and name. The first Success or Fail wins,
        /// and any later result call is ignored.
        /// </summary>
        private sealed class ConsoleOperation : ILoggerOperation
        {
            private readonly string _name;
            private readonly string _type;
            private bool _hasResult;

            public ConsoleOperation(string type, string name)
            {
                _type = type;
                _name = name;
            }

            public void Fail(
                long durationMs,
                string result,
                IDictionary<string, double> extraMetrics = null,
                IDictionary<string, object> extraProperties = null)
            {
                SetResult(durationMs, false, result, extraMetrics, extraProperties);
            }

            public void Success(
                long durationMs,
                string result,
                IDictionary<string, double> extraMetrics = null,
                IDictionary<string, object> extraProperties = null
                )
            {
                SetResult(durationMs, true, result, extraMetrics, extraProperties);
            }

            /// <summary>
            /// Builds the whole record in one StringBuilder and writes it with a single WriteLine
            /// call. Example: a dependency "Sql:Orders" that succeeds in 12 ms prints "Finished
            /// dependency: Sql:Orders in 12ms  (result: success, code: ok)". One "- key: value"
            /// line follows for each metric and then each property.
            /// </summary>
            private void SetResult(long durationMs, bool success, string result, IDictionary<string, double> extraMetrics, IDictionary<string, object> extraProperties)
            {
                if (_hasResult)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"Finished {_type}: {_name} in {durationMs}ms  (result: {(success ? "success" : "failure")}, code: {result})");
                if (extraMetrics != null)
                {
                    foreach (KeyValuePair<string, double> metric in extraMetrics)
                    {
                        sb.AppendLine($"- {metric.Key}: {metric.Value}");
                    }
                }
                if (extraProperties != null)
                {
                    foreach (KeyValuePair<string, object> property in extraProperties)
                    {
                        sb.AppendLine($"- {property.Key}: {property.Value}");
                    }
                }

                // TrimEnd drops the newline left by the last AppendLine, because WriteLine adds
                // its own.
                Console.WriteLine(sb.ToString().TrimEnd());
                // The flag is set only after writing, and that is what turns later Success or Fail
                // calls into no-ops.
                _hasResult = true;
            }
        }
    }
}
