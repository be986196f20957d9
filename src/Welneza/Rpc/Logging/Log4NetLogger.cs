/*
 * Sends log records and operation results to log4net through one shared logger obtained for this
 * type. Trace, Event and Exception go through one formatter. It writes the message and then
 * separate entries for properties, metrics and the exception, all at the log4net level mapped from
 * the caller's LogLevel. StartOperation and StartDependency log a start entry at Info and return a
 * private handle that logs one Info finish record on the first Success or Fail. LogFilter is held
 * here for LogContext to read, and ToString reports the root appenders and the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Welneza.Rpc.Logging
{
    public class Log4NetLogger : ILogger
    {
        /// <summary>
        /// The field is static, so every instance writes through the same log4net logger and
        /// therefore the same appender configuration.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Log4NetLogger));

        public LogLevel? LogFilter { get; set; }

        public void Trace(LogLevel logLevel, string message, IDictionary<string, string> properties)
        {
            InternalLog(logLevel, message, properties, null, null);
        }

        public void Event(LogLevel logLevel, string eventName, IDictionary<string, string> properties,
                          IDictionary<string, double> metrics)
        {
            InternalLog(logLevel, "EVENT: " + eventName, properties, metrics, null);
        }

        public void Exception(LogLevel logLevel, string message, Exception exc, IDictionary<string, string> properties,
                              IDictionary<string, double> metrics)
        {
            InternalLog(logLevel, message, properties, metrics, exc);
        }

        public ILoggerOperation StartOperation(ILogOperation logOperation)
        {
            // Start entries are always written at Info, whatever level the context that started
            // the operation uses.
            Log.Info("Starting operation: " + logOperation.OperationName);
            return new Log4NetOperation("operation", logOperation.OperationName);
        }

        public ILoggerOperation StartDependency(ILogDependency logDependency)
        {
            var name = logDependency.Type + ":" + logDependency.Name;
            Log.Info("Starting dependency " + name);
            return new Log4NetOperation("dependency", name);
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
            // The level is resolved once, so the message and each detail entry are written as
            // separate log4net events at the same level.
            var logFunc = GetLogFunc(logLevel);
            // Passing a null exception keeps these entries free of exception data.
            logFunc(message, null);
            if (properties != null && properties.Any())
            {
                logFunc("- Properties: " + string.Join(", ", properties.Select(p => p.Key + ": '" + p.Value + "'")), null);
            }
            if (metrics != null && metrics.Any())
            {
                logFunc("- Metrics: " + string.Join(", ", metrics.Select(p => $"{p.Key}: {p.Value}")), null);
            }
            if (exc != null)
            {
                // The exception is passed as log4net's exception argument rather than formatted
                // into the text, so the configured layout decides how it is rendered.
                logFunc($"- Exception:", exc);
            }
        }

        /// <summary>
        /// Maps Verbose to Debug, Information to Info, Warning to Warn, Error to Error and Critical
        /// to Fatal. Any other value throws ArgumentOutOfRangeException, so callers must pass one
        /// of these five levels.
        /// </summary>
        private static Action<string, Exception> GetLogFunc(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Verbose:
                    return (msg, exc) => Log.Debug(msg, exc);
                case LogLevel.Information:
                    return (msg, exc) => Log.Info(msg, exc);
                case LogLevel.Warning:
                    return (msg, exc) => Log.Warn(msg, exc);
                case LogLevel.Error:
                    return (msg, exc) => Log.Error(msg, exc);
                case LogLevel.Critical:
                    return (msg, exc) => Log.Fatal(msg, exc);
                default:
                    throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel.ToString(), "Invalid log level");
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Log4NetLogger(");
            
            // Appenders are read from the root of the repository after casting it to log4net's
            // Hierarchy. Appenders attached only to other loggers are not listed.
            sb.Append("Appenders=[" + string.Join(", ", ((log4net.Repository.Hierarchy.Hierarchy)Log.Logger.Repository).Root.Appenders.Cast<log4net.Appender.IAppender>().Select(a =>
            {
                StringBuilder sb2 = new StringBuilder(a.GetType().Name);
                if (a is log4net.Appender.FileAppender fa)
                {
                    sb2.Append("(file='" + fa.File + "')");
                }
                return sb2.ToString();
            })));
            
            sb.Append("],Filter=" + (LogFilter?.ToString() ?? "<none>")).Append(')');
            return sb.ToString();
        }
        
        /// <summary>
        /// Same contract as the console handle: one finish record per handle, with later results
        /// ignored.
        /// </summary>
        private sealed class Log4NetOperation : ILoggerOperation
        {
            private readonly string _name;
            private readonly string _type;
            private bool _hasResult;

            public Log4NetOperation(string type, string name)
            {
                _type = type;
                _name = name;
            }

            public void Fail(
                long durationMs,
                string result,
                IDictionary<string, double> extraMetrics = null,
                IDictionary<string, object> extraProperties = null
                )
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

                // The finish record is a single multi-line Info event. TrimEnd removes the
                // trailing newline from the last AppendLine.
                Log.Info(sb.ToString().TrimEnd());
                _hasResult = true;
            }
        }
    }
}
