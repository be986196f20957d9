using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf.Bindings;
using Welneza.Rpc.Wcf.Helpers;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class WcfLoggingBehaviorTests
    {
        [Fact]
        public void CallsAreLoggedAsOperationAndDependency()
        {
            var serviceLogger = new RecordingLogger();
            var clientLogger = new RecordingLogger();
            var uri = new Uri($"net.tcp://127.0.0.1:{FreePort()}/Echo");
            using (var host = new ServiceHost(typeof(EchoService)))
            {
                host.AddServiceEndpoint(typeof(IEcho), WcfHelper.GetDefaultBinding<IEcho>(), uri);
                host.Description.Behaviors.Add(new WcfLoggingBehavior(() => new LogContext(serviceLogger, LogLevel.Verbose, true)));
                host.Open();
                var factory = new ChannelFactory<IEcho>(WcfHelper.GetDefaultBinding<IEcho>(), new EndpointAddress(uri));
                factory.Endpoint.EndpointBehaviors.Add(new WcfLoggingBehavior(() => new LogContext(clientLogger, LogLevel.Verbose, true)));
                var channel = factory.CreateChannel();
                using (new LogContext(clientLogger, LogLevel.Verbose, true))
                {
                    Assert.Equal("hello", channel.Echo("hello"));
                    Assert.Throws<FaultException>(() => channel.Echo("fail"));
                }

                // Mono's client hands no fault reply to the inspectors: its dependency fails when
                // the channel closes.
                ((IClientChannel)channel).Close();
                factory.Close();
            }

            Assert.Equal(new[] { "operation WCF:IEcho/Echo success", "operation WCF:IEcho/Echo fail" }, serviceLogger.Completed);
            Assert.Equal(new[] { "dependency WCF:IEcho/Echo success", "dependency WCF:IEcho/Echo fail" }, clientLogger.Completed);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [ServiceContract(Namespace = "urn:Welneza.Rpc.Tests")]
        [DefaultBinding(typeof(LargeBinaryTcpBinding))]
        public interface IEcho
        {
            [OperationContract]
            string Echo(string text);
        }

        public class EchoService : IEcho
        {
            public string Echo(string text) => text == "fail" ? throw new FaultException("failed on request") : text;
        }

        private class RecordingLogger : ILogger
        {
            public List<string> Completed { get; } = new List<string>();

            public LogLevel? LogFilter => null;

            public void Trace(LogLevel logLevel, string message, IDictionary<string, string> properties) { }

            public void Event(LogLevel logLevel, string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics) { }

            public void Exception(LogLevel logLevel, string message, Exception exc, IDictionary<string, string> properties, IDictionary<string, double> metrics) { }

            public ILoggerOperation StartOperation(ILogOperation logOperation) => new Operation(this, "operation " + logOperation.OperationName);

            public ILoggerOperation StartDependency(ILogDependency logDependency) => new Operation(this, $"dependency {logDependency.Type}:{logDependency.Name}");

            public void Flush() { }

            private class Operation : ILoggerOperation
            {
                private readonly RecordingLogger _logger;
                private readonly string _name;

                public Operation(RecordingLogger logger, string name)
                {
                    _logger = logger;
                    _name = name;
                }

                public void Fail(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null) => Add("fail");

                public void Success(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null) => Add("success");

                private void Add(string result)
                {
                    lock (_logger.Completed)
                    {
                        _logger.Completed.Add(_name + " " + result);
                    }
                }
            }
        }
    }
}
