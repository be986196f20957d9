/*
 * Tests the bootstrapper's saved configuration and its parsing of a typed server.
 * MainWindowModel.ConfigurationFile is static, so the first test points it at a fresh folder under
 * the temp path before any model loads. It then runs save, load and delete through separate model
 * instances. The other two tests check manual server text and the duplicate rule of
 * BootstrapperConfiguration.AddServer.
 */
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
            // The random folder does not exist yet, so the first load reads from a missing file
            // and is expected to give no default.
            MainWindowModel.ConfigurationFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Bootstrapper.config");
            var model = new MainWindowModel();
            model.LoadConfiguration();
            Assert.Null(model.Configuration.Default);

            var server = new Server { Hostname = "deploy", Port = 8010 };
            model.Configuration.AddServer(server);
            model.Configuration.Default = new DefaultInstance { Server = server, Instance = "Production" };
            model.SaveConfiguration();

            // A second model reads the file written by the first, so the asserts below check what
            // was persisted, not what stayed in memory.
            var loaded = new MainWindowModel();
            loaded.LoadConfiguration();
            Assert.Equal("Production", loaded.Configuration.Default.Instance);
            // The reloaded server is a separate object compared through Equals, so this passes
            // only if Server equality holds for the reloaded values.
            Assert.Equal(server, loaded.Configuration.Default.Server);
            Assert.Equal(new[] { server }, loaded.Configuration.Servers);

            MainWindowModel.DeleteConfiguration();
            // Loading again on the same model after the delete must replace its earlier state,
            // leaving no default and no servers.
            loaded.LoadConfiguration();
            Assert.Null(loaded.Configuration.Default);
            Assert.Empty(loaded.Configuration.Servers);
        }
    
        /// <summary>
        /// Valid text is trimmed and lowercased, and a missing port gives 0; a non-numeric port, a
        /// path or a user part gives no server at all.
        /// </summary>
        [Theory]
        [InlineData("deploy", "deploy", 0)]
        [InlineData(" Deploy.local:8010 ", "deploy.local", 8010)]
        [InlineData("127.0.0.1:9000", "127.0.0.1", 9000)]
        [InlineData("", null, 0)]
        [InlineData("deploy:port", null, 0)]
        [InlineData("deploy/WcfLauncher", null, 0)]
        [InlineData("user@deploy", null, 0)]
        public void TypedServerIsParsed(string text, string hostname, int port)
        {
            var server = new MainWindowModel { ManualServer = text }.GetManualServer();

            Assert.Equal(hostname, server?.Hostname);
            // A null server maps to port 0, so the invalid cases check port 0 along with a null
            // hostname.
            Assert.Equal(port, server?.Port ?? 0);
        }

        [Fact]
        public void AddServerSkipsTheSameServer()
        {
            var configuration = new BootstrapperConfiguration();
            configuration.AddServer(new Server { Hostname = "Deploy" });
            configuration.AddServer(new Server { Hostname = "deploy", Port = 8000 });
            configuration.AddServer(new Server { Hostname = "deploy", Port = 8010 });

            // The first server has port 0, the one on 8000 is skipped as matching it although the
            // hostname case differs, and the one on 8010 is kept, giving ports 0 and 8010.
            Assert.Equal(new[] { 0, 8010 }, configuration.Servers.ConvertAll(s => s.Port));
        }
    }
}
