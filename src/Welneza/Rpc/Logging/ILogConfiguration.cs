/*
 * Supplies a default LogLevel and the list of ILogger outputs.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public interface ILogConfiguration
    {
        LogLevel DefaultLogLevel { get; }
        IList<ILogger> Loggers { get; }
    }
}
