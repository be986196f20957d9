/*
 * Runs a real WCF echo service over net.tcp on the loopback address, with WcfLoggingBehavior on
 * both the host and the client channel factory, each building a LogContext over its own
 * RecordingLogger. A successful call and a faulting call must show up, in call order, as operation
 * lines on the service side and dependency lines on the client side. The behavior's dispatch
 * inspector is then driven directly with a request that has no Action header, to check the name it
 * logs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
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
                // Host and client both take their binding from GetDefaultBinding<IEcho>, so the
                // two ends match.
                host.AddServiceEndpoint(typeof(IEcho), WcfHelper.GetDefaultBinding<IEcho>(), uri);
                host.Description.Behaviors.Add(new WcfLoggingBehavior(() => new LogContext(serviceLogger, LogLevel.Verbose, true)));
                host.Open();
                var factory = new ChannelFactory<IEcho>(WcfHelper.GetDefaultBinding<IEcho>(), new EndpointAddress(uri));
                factory.Endpoint.EndpointBehaviors.Add(new WcfLoggingBehavior(() => new LogContext(clientLogger, LogLevel.Verbose, true)));
                var channel = factory.CreateChannel();
                using (new LogContext(clientLogger, LogLevel.Verbose, true))
                {
                    Assert.Equal("hello", channel.Echo("hello"));
                    // The service throws for "fail", so the client sees a FaultException and both
                    // sides record a failure.
                    Assert.Throws<FaultException>(() => channel.Echo("fail"));
                }

                // Mono's client hands no fault reply to the inspectors: its dependency fails when
                // the channel closes.
                ((IClientChannel)channel).Close();
                factory.Close();
            }

            // Only lines starting with operation or dependency are compared, so any other lines
            // the loggers record do not matter.
            Assert.Equal(new[] { "operation WCF:IEcho/Echo: success", "operation WCF:IEcho/Echo: fail" }, serviceLogger.Lines.Where(l => l.StartsWith("operation")));
            Assert.Equal(new[] { "dependency WCF:IEcho/Echo: success", "dependency WCF:IEcho/Echo: fail" }, clientLogger.Lines.Where(l => l.StartsWith("dependency")));

            // A request without an Action header is named by its address.
            var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(IEcho)), WcfHelper.GetDefaultBinding<IEcho>(), new EndpointAddress(uri));
            var dispatcher = new EndpointDispatcher(endpoint.Address, "IEcho", "urn:Welneza.Rpc.Tests");
            new WcfLoggingBehavior(() => new LogContext(serviceLogger, LogLevel.Verbose, true)).ApplyDispatchBehavior(endpoint, dispatcher);
            // Single asserts that ApplyDispatchBehavior added exactly one message inspector.
            var inspector = dispatcher.DispatchRuntime.MessageInspectors.Single();
            var request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, (string)null);
            request.Headers.To = uri;
            Message reply = null;
            // The state returned by AfterReceiveRequest is passed to BeforeSendReply. The null
            // reply is logged as success, and the call is named "/Echo" from the To address.
            inspector.BeforeSendReply(ref reply, inspector.AfterReceiveRequest(ref request, null, null));
            Assert.Equal("operation WCF:/Echo: success", serviceLogger.Lines.Last(l => l.StartsWith("operation")));
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back before the listener is
            // stopped.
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
    }
}
