using System.Collections.Generic;
using Welneza.Rpc.Logging;

namespace Welneza.Rpc.Deployment.Bootstrapper4.Configuration
{
    /// <summary>
    /// The bootstrapper logs through log4net from Information up.
    /// </summary>
    public class LogConfiguration : ILogConfiguration
    {
        public LogLevel DefaultLogLevel => LogLevel.Information;

        public IList<ILogger> Loggers { get; } = new List<ILogger> { new Log4NetLogger() };
    }
}
