/*
 * Static logging entry points that each run their work inside a LogContext created for the call
 * and disposed afterwards. Every public method goes through PerformOnContext, which chooses how
 * that context is built and, when no current context exists, first records a warning about it.
 * Trace, Event and Exception pass their arguments on to the matching LogContext method, while
 * Availability builds its telemetry item here and sends it straight to the telemetry client.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights.DataContracts;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Logging;

namespace Welneza.Rpc.Global.Logging {
    /// <summary> 
    /// Provides static methods to log Trace, Event, Exception and Availability style events on the current or on a new log context. 
    /// </summary> 
    public static class Log {
        /// <summary>
        /// Thrown and caught only so that the missing-context warning carries a real exception with
        /// a stack trace.
        /// </summary>
        private class LogContextException : Exception {
            public LogContextException(string message) : base(message) {}
        }

        private static void PerformOnContext(LogLevel logLevel, Action<LogContext> action) {
            // True when a current context does exist, which gets a plain new LogContext; when
            // there is none, the context is built from the configured ILogConfiguration.
            bool logContextWasNull = LogContext.Current != null;

            using (var context = logContextWasNull ? new LogContext() : new LogContext(Factory.GetInstance<ILogConfiguration>())) {
                // Only with no current context: the new context is tagged with a random
                // NullContextId, and a warning carrying a LogContextException is logged under the
                // caller's level before the real action runs.
                if (!logContextWasNull) {
                    context.Add("NullContextId", Guid.NewGuid().ToString("N"));
                    context.RunWithLogLevel(logLevel, () => {
                        try {
                            throw new LogContextException("LogContext.Current was null");
                        } catch (Exception exc) {
                            Exception(LogLevel.Warning, exc);
                        }
                    });
                }
                action(context);
            }
        }
        public static void Trace(LogLevel logLevel, string message, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false) {
            PerformOnContext(logLevel, logContext => logContext.Trace(logLevel, message, extraProperties, skipDefaultProperties));
        }

        public static void Event(LogLevel logLevel, string message, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null) {
            PerformOnContext(logLevel, logContext => logContext.Event(logLevel, message, extraProperties, skipDefaultProperties, metrics));
        }

        public static void Exception(LogLevel logLevel, string message, Exception exc, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null) {
            PerformOnContext(logLevel, logContext => logContext.Exception(logLevel, message, exc, extraProperties, skipDefaultProperties, metrics));
        }

        /// <summary>
        /// Same as the overload above, with a null message.
        /// </summary>
        public static void Exception(LogLevel logLevel, Exception exc, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null) {
            Exception(logLevel, null, exc, extraProperties, skipDefaultProperties, metrics);
        }


        public static void Availability(
            LogLevel logLevel, string name, DateTimeOffset timeStamp,
            TimeSpan duration, string location, bool success, IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false, IDictionary<string, double> metrics = null) {
            PerformOnContext(logLevel, logContext => {
                logContext.RunWithLogLevel(logLevel, () => {
                    // The last constructor argument is the message, left null here; properties and
                    // metrics are then copied in from the context and the caller.
                    var availability = new AvailabilityTelemetry(name, timeStamp, duration, location, success, null);

                    var properties = logContext.GetEffectiveProperties(extraProperties, skipDefaultProperties);
                    if (properties != null) {
                        foreach (var p in properties)
                            availability.Properties.Add(p);
                    }

                    if (metrics != null) {
                        foreach (var p in metrics)
                            availability.Metrics.Add(p);
                    }

                    // The null-conditional call means nothing is sent when the telemetry client is
                    // null.
                    Factory.GetInstance<ILogTelemetry>().TelemetryClient?.TrackAvailability(availability);
                });
            });
        }
    }
}
