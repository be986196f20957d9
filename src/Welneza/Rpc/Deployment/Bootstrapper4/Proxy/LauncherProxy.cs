using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using Welneza.Common.Utility;
using Welneza.Rpc.Deployment.Interface;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf.Helpers;

namespace Welneza.Rpc.Deployment.Bootstrapper4.Proxy
{
    /// <summary>
    /// Client of a deployment server's launcher (IWcfLauncher) and its streams
    /// (IWcfLauncherStreams). Dispose aborts a running call or download, from any thread.
    /// </summary>
    public class LauncherProxy : DisposableBase
    {
        private readonly ILogConfiguration _logConfiguration;
        private readonly ChannelFactory<IWcfLauncher> _launcherFactory;
        private readonly ChannelFactory<IWcfLauncherStreams> _streamsFactory;
        private readonly IWcfLauncher _launcher;
        private readonly IWcfLauncherStreams _streams;

        public LauncherProxy(Uri uri, ILogConfiguration logConfiguration, IEnumerable<IEndpointBehavior> behaviors)
            : this(new EndpointAddress(uri), logConfiguration, behaviors)
        {
        }

        public LauncherProxy(EndpointAddress endpointAddress, ILogConfiguration logConfiguration, IEnumerable<IEndpointBehavior> behaviors)
        {
            EndpointAddress = endpointAddress;
            _logConfiguration = logConfiguration;
            _launcherFactory = CreateFactory<IWcfLauncher>(endpointAddress, behaviors);
            _streamsFactory = CreateFactory<IWcfLauncherStreams>(new EndpointAddress(GetStreamsUri(endpointAddress.Uri)), behaviors);
            _launcher = _launcherFactory.CreateChannel();
            _streams = _streamsFactory.CreateChannel();
        }

        public EndpointAddress EndpointAddress { get; }

        /// <summary>
        /// The streams endpoint stands beside the launcher's, under the streams contract's agent id.
        /// </summary>
        public static Uri GetStreamsUri(Uri launcherUri)
        {
            return new Uri(launcherUri, WcfHelper.GetWcfAgentId(typeof(IWcfLauncherStreams)));
        }

        /// <summary>
        /// Null or empty when the server is ready, else why it is not.
        /// </summary>
        public Task<string> ServiceReadyAsync() => Call(() => _launcher.ServiceReadyAsync());

        public Task<ServerInfo> GetServerInfoAsync() => Call(() => _launcher.GetServerInfoAsync());

        public Task<IList<InstanceInfo>> GetInstancesAsync() => Call(() => _launcher.GetInstancesAsync());

        public Task<Stream> DownloadInstanceAsync(string id) => Call(() => _streams.DownloadInstanceAsync(id));

        protected override void Dispose(bool disposing)
        {
            foreach (var communicationObject in new[] { (ICommunicationObject)_launcher, (ICommunicationObject)_streams, _launcherFactory, _streamsFactory })
            {
                communicationObject.Abort();
            }
        }

        private static ChannelFactory<TContract> CreateFactory<TContract>(EndpointAddress address, IEnumerable<IEndpointBehavior> behaviors)
        {
            var factory = new ChannelFactory<TContract>(WcfHelper.GetDefaultBinding<TContract>(), address);
            foreach (var behavior in behaviors)
            {
                factory.Endpoint.EndpointBehaviors.Add(behavior);
            }

            return factory;
        }

        /// <summary>
        /// The call starts in a context of the bootstrapper's configuration, so that the logging
        /// behaviour's client side logs to its loggers.
        /// </summary>
        private Task<T> Call<T>(Func<Task<T>> call)
        {
            CheckDisposed();
            using (new LogContext(_logConfiguration))
            {
                return call();
            }
        }
    }
}
