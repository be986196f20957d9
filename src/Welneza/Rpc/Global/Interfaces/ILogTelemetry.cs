/*
 * Exposes an Application Insights TelemetryClient for sending telemetry.
 */
using Microsoft.ApplicationInsights;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface ILogTelemetry
    {
        TelemetryClient TelemetryClient { get; }
    }
}
