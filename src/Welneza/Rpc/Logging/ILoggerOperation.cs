/*
 * Ends a tracked operation or dependency as failed or succeeded. Each end takes the duration in
 * milliseconds, a result, and optional extra metrics and properties that default to null.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public interface ILoggerOperation
    {
        void Fail(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null);
        void Success(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null);
    }
}
