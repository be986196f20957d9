// Stand-in for the deployment server, which is outside this project: it serves the *.zip files
// of one folder as instances over IWcfLauncher and IWcfLauncherStreams, with the project's own
// bindings, at the addresses LauncherProxy calls, and answers WS-Discovery probes with this
// machine's host name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using Welneza.Rpc.Deployment.Bootstrapper4.Configuration;
using Welneza.Rpc.Deployment.Bootstrapper4.Proxy;
using Welneza.Rpc.Deployment.Interface;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Helpers;

namespace LauncherServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: LauncherServer.exe FOLDER-WITH-ZIP-FILES [PORT]");
                return 1;
            }

            var port = args.Length > 1 ? int.Parse(args[1]) : Server.DefaultPort;
            var launcherUri = new Uri($"net.tcp://{Dns.GetHostName()}:{port}/{WcfHelper.GetWcfAgentId(typeof(IWcfLauncher))}");
            var logging = new WcfLoggingBehavior(() => new LogContext(new ConsoleLogger(), LogLevel.Information, true));
            using (var host = new ServiceHost(new LauncherService(args[0])))
            {
                host.AddServiceEndpoint(typeof(IWcfLauncher), WcfHelper.GetDefaultBinding<IWcfLauncher>(), launcherUri);
                host.AddServiceEndpoint(typeof(IWcfLauncherStreams), WcfHelper.GetDefaultBinding<IWcfLauncherStreams>(), LauncherProxy.GetStreamsUri(launcherUri));
                host.Description.Behaviors.Add(logging);
                host.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
                host.AddServiceEndpoint(new UdpDiscoveryEndpoint());
                host.Open();
                Console.WriteLine($"Serving the zip files of '{Path.GetFullPath(args[0])}' on {launcherUri}; press Enter to stop.");
                Console.ReadLine();
            }

            return 0;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LauncherService : IWcfLauncher, IWcfLauncherStreams
    {
        private readonly string _folder;
        private readonly DateTime _startedUtc = DateTime.UtcNow;

        public LauncherService(string folder)
        {
            _folder = folder;
        }

        public Task<ServiceState> GetServiceStateAsync()
        {
            return Task.FromResult(new ServiceState { Version = typeof(LauncherService).Assembly.GetName().Version.ToString(), StartedUtc = _startedUtc });
        }

        public Task<string> ServiceReadyAsync()
        {
            return Task.FromResult<string>(null);
        }

        public Task<ServerInfo> GetServerInfoAsync()
        {
            return Task.FromResult(new ServerInfo { Id = Environment.MachineName, Description = Environment.MachineName });
        }

        public Task<IList<InstanceInfo>> GetInstancesAsync()
        {
            IList<InstanceInfo> instances = GetZipFiles()
                .Select(file => new InstanceInfo { Id = file.Key, Description = Path.GetFileNameWithoutExtension(file.Value), IsActual = true })
                .ToList();
            return Task.FromResult(instances);
        }

        public Task<Stream> DownloadInstanceAsync(string id)
        {
            var file = GetZipFiles().FirstOrDefault(f => f.Key == id).Value
                       ?? throw new FaultException("Unknown instance '" + id + "'.");
            return Task.FromResult<Stream>(File.OpenRead(file));
        }

        /// <summary>
        /// The zip files by the SHA-256 of their content.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetZipFiles()
        {
            using (var sha = SHA256.Create())
            {
                foreach (var file in Directory.GetFiles(_folder, "*.zip").OrderBy(f => f))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                        yield return new KeyValuePair<string, string>(hash, file);
                    }
                }
            }
        }
    }
}
