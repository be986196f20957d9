/*
 * Decides whether a log level is enabled: the current log context decides when one exists,
 * otherwise only levels at or above the configured default pass.
 */
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Logging;

namespace Welneza.Rpc.Global.Logging {
    public static class LogLevelExtensions {
        public static bool IsEnabled(this LogLevel logLevel) {
            if (LogContext.Current != null) {
                return LogContext.Current.IsLogLevelEnabled(logLevel);
            }
            var logConfiguration = Factory.GetInstance<ILogConfiguration>();
            return logLevel >= logConfiguration.DefaultLogLevel;
        }
    }
}
