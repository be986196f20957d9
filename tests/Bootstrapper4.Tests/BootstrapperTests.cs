using System.IO;
using Welneza.Rpc.Deployment.Bootstrapper4;
using Welneza.Rpc.Deployment.Bootstrapper4.Configuration;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class BootstrapperTests
    {
        [Fact]
        public void ConfigurationIsSavedLoadedAndDeleted()
        {
            MainWindowModel.ConfigurationFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Bootstrapper.config");
            var model = new MainWindowModel();
            model.LoadConfiguration();
            Assert.Null(model.Configuration.Default);

            var server = new Server { Hostname = "deploy", Port = 8010 };
            model.Configuration.AddServer(server);
            model.Configuration.Default = new DefaultInstance { Server = server, Instance = "Production" };
            model.SaveConfiguration();

            var loaded = new MainWindowModel();
            loaded.LoadConfiguration();
            Assert.Equal("Production", loaded.Configuration.Default.Instance);
            Assert.Equal(server, loaded.Configuration.Default.Server);
            Assert.Equal(new[] { server }, loaded.Configuration.Servers);

            MainWindowModel.DeleteConfiguration();
            loaded.LoadConfiguration();
            Assert.Null(loaded.Configuration.Default);
            Assert.Empty(loaded.Configuration.Servers);
        }
    }
}
