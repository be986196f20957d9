/*
 * Log configuration with Critical as its default level and no loggers, sharing one empty array.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public class NullLogConfiguration : ILogConfiguration
    {
        public LogLevel DefaultLogLevel => LogLevel.Critical;

        private static readonly ILogger[] _empty = new ILogger[0];
        public IList<ILogger> Loggers => _empty;
    }
}
