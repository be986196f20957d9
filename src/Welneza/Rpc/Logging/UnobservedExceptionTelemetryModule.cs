/*
 * Reports exceptions of faulted tasks that were never observed as Critical exception telemetry,
 * using the configuration stored by Initialize. The constructor subscribes to
 * TaskScheduler.UnobservedTaskException and Dispose unsubscribes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Welneza.Rpc.Logging
{
    public sealed class UnobservedExceptionTelemetryModule : ITelemetryModule, IDisposable
    {
        private TelemetryConfiguration _telemetryConfiguration;

        public UnobservedExceptionTelemetryModule()
        {
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        public void Dispose()
        {
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
        }

        public void Initialize(TelemetryConfiguration configuration)
        {
            _telemetryConfiguration = configuration;
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // A client is created for each event on the stored configuration, so Initialize must
            // have run first; args.Exception is the task's AggregateException.
            new TelemetryClient(_telemetryConfiguration).TrackException(new ExceptionTelemetry(args.Exception)
            {
                SeverityLevel = SeverityLevel.Critical
            });
        }
    }
}
