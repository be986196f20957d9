/*
 * Reports exceptions that reach the AppDomain unhandled as Critical exception telemetry. The
 * constructor subscribes to the event and Dispose unsubscribes. Initialize stores the
 * configuration the handler later reads, so Initialize must run before any unhandled exception is
 * reported.
 */
using System;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Welneza.Rpc.Logging
{
    public sealed class UnhandledExceptionTelemetryModule : ITelemetryModule, IDisposable
    {
        private TelemetryConfiguration _telemetryConfiguration;

        public UnhandledExceptionTelemetryModule()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
        }

        public void Initialize(TelemetryConfiguration configuration)
        {
            _telemetryConfiguration = configuration;
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // A new in-memory channel copies the developer mode and endpoint of the configured
            // channel and is disposed at the end of this block.
            using (
                var inMemoryChannel = new InMemoryChannel()
                {
                    DeveloperMode = _telemetryConfiguration.TelemetryChannel.DeveloperMode,
                    EndpointAddress = _telemetryConfiguration.TelemetryChannel.EndpointAddress
                }
                )
            {
                var newConfig = new TelemetryConfiguration()
                {
                    TelemetryChannel = inMemoryChannel,
                    InstrumentationKey = _telemetryConfiguration.InstrumentationKey
                };

                // The initializers are copied so that telemetry sent through the new configuration
                // is enriched the same way as telemetry sent through the original one.
                foreach (var initializer in _telemetryConfiguration.TelemetryInitializers)
                    newConfig.TelemetryInitializers.Add(initializer);

                var telemetryClient = new TelemetryClient(newConfig);
                // ExceptionObject is typed object, so the cast yields null when it is not an
                // Exception.
                telemetryClient.TrackException(new ExceptionTelemetry(
                    unhandledExceptionEventArgs.ExceptionObject as Exception)
                {SeverityLevel = SeverityLevel.Critical});
                // Flush pushes the buffered item out through the channel before the channel is
                // disposed.
                telemetryClient.Flush();
            }
        }
    }
}
