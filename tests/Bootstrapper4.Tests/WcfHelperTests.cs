using Welneza.Rpc.Deployment.Interface;
using Welneza.Rpc.Global.Configuration;
using Welneza.Rpc.Wcf.Bindings;
using Welneza.Rpc.Wcf.Configuration;
using Welneza.Rpc.Wcf.Helpers;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class WcfHelperTests
    {
        [Fact]
        public void ServiceConfigurationComesFromTheAgentsServer()
        {
            var agents = DefaultAgents.Get();
            // The service Uri is this server's base URI plus the service Id. The binding is the
            // contract's default.
            WcfHelper.GetAgent(agents, typeof(IWcfLauncher)).Server = new Server { Id = "main", BaseUri = "net.tcp://deploy:8000/" };

            var configuration = WcfHelper.GetServiceConfiguration(agents, typeof(IWcfLauncher));

            Assert.Equal("WcfLauncher", configuration.Id);
            Assert.Equal("net.tcp://deploy:8000/WcfLauncher", configuration.Uri.ToString());
            Assert.IsType<LargeBinaryTcpBinding>(configuration.Binding);
        }
    }
}
