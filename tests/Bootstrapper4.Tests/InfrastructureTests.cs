/*
 * Tests infrastructure pieces: the JSON converter, the container policy that keeps proxy
 * interfaces as singletons, and telemetry enriched from the log context, including unobserved task
 * exceptions. Telemetry is sent to LocalChannel, an in-memory channel, so the test can read the
 * items in the order they were sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using StructureMap;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Ioc;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf.Client;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class InfrastructureTests
    {
        public class Reading
        {
            public string Sensor { get; set; }

            public double Value { get; set; }
        }

        [Fact]
        public void JsonRoundTrips()
        {
            var json = JsonHelper.GetJsonConverter();

            var text = json.From(new Reading { Sensor = "t1", Value = 2.5 });

            // Properties are written in declaration order with no spaces.
            Assert.Equal(@"{""Sensor"":""t1"",""Value"":2.5}", text);
            Assert.Equal("t1", json.To<Reading>(text).Sensor);
            Assert.Equal(2.5, ((Reading)json.To(typeof(Reading), text)).Value);
        }

        /// <summary>
        /// IClock derives from IProxy and IWorker does not, which is what the singleton test
        /// contrasts.
        /// </summary>
        public interface IClock : IProxy
        {
        }

        public interface IWorker
        {
        }

        public class Clock : IClock
        {
            public event EventHandler Connected;
            public event EventHandler Disconnected;

            public bool IsConnected => Connected != null && Disconnected != null;

            public bool IsConfigured => true;
        }

        public class Worker : IWorker
        {
        }

        [Fact]
        public void ContainerKeepsProxiesAsSingletons()
        {
            // Factory.Container is static shared state, so it is reset to null in finally to keep
            // this configuration from reaching other tests.
            Factory.Container = new Container(c =>
            {
                c.Policies.Add<ClientBaseSingletonPolicy>();
                c.For<IClock>().Use<Clock>();
                c.For<IWorker>().Use<Worker>();
            });
            try
            {
                Assert.Same(Factory.GetInstance<IClock>(), Factory.GetInstance<IClock>());
                // ClientBaseSingletonPolicy returns one shared Clock for the proxy interface,
                // while Worker gets a new instance per request.
                Assert.NotSame(Factory.GetInstance<IWorker>(), Factory.GetInstance<IWorker>());
            }
            finally
            {
                Factory.Container = null;
            }
        }

        private class LocalChannel : ITelemetryChannel
        {
            public List<ITelemetry> Items { get; } = new List<ITelemetry>();

            public bool? DeveloperMode { get; set; }

            public string EndpointAddress { get; set; }

            public void Send(ITelemetry item)
            {
                // Locked because the unobserved-exception module may call Send from another thread
                // than the test.
                lock (Items)
                {
                    Items.Add(item);
                }
            }

            public void Flush()
            {
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void TelemetryCarriesContextAndUnobservedExceptions()
        {
            var channel = new LocalChannel();
            var configuration = new TelemetryConfiguration { TelemetryChannel = channel };
            // The initializer copies the current LogContext's operation name, user and properties
            // onto each item tracked inside the using blocks.
            configuration.TelemetryInitializers.Add(new LogContextTelemetryInitializer());
            var client = new TelemetryClient(configuration);

            using (var context = new LogContext(new RecordingLogger(), LogLevel.Information, true))
            using (context.StartOperation("Import"))
            {
                context.User = "jan";
                context.Add("line", "1");
                client.TrackTrace("hello");
                client.TrackException(new InvalidOperationException("broken"));
            }

            // Items are read by position in tracking order: the trace first, then the exception.
            var trace = (TraceTelemetry)channel.Items[0];
            Assert.Equal("Import", trace.Context.Operation.Name);
            Assert.Equal("jan", trace.Context.User.Id);
            Assert.Equal("1", trace.Properties["line"]);
            Assert.Equal("1", ((ExceptionTelemetry)channel.Items[1]).Properties["line"]);

            using (var module = new UnobservedExceptionTelemetryModule())
            {
                module.Initialize(configuration);
                // The faulted task is never observed, so its exception surfaces only once the task
                // is finalized. The loop forces collection and finalizers up to 50 times, about
                // one second of sleeps, until a third item arrives.
                Task.Run(() => throw new InvalidOperationException("unobserved"));
                for (var i = 0; i < 50 && channel.Items.Count < 3; i++)
                {
                    System.Threading.Thread.Sleep(20);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            var unobserved = Assert.IsType<ExceptionTelemetry>(channel.Items[2]);
            // Unobserved exceptions are expected at Critical severity.
            Assert.Equal(SeverityLevel.Critical, unobserved.SeverityLevel);
        }
    }
}
