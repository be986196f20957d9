/*
 * Runs WS-Discovery scans over UDP for one contract type, raising AgentFound for each endpoint as
 * it is found and ScanFinished when a scan ends. _sync guards _client and _isDisposed so that
 * StartScan, the completion handler and Dispose agree on which client is current. A completion
 * from a client that is no longer current is ignored.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace Welneza.Rpc.Deployment.Bootstrapper4
{
    /// <summary>
    /// Finds the endpoints of a contract on the local network by WS-Discovery. Raises no events
    /// once disposed.
    /// </summary>
    public class Discovery : IDisposable
    {
        private readonly Type _contractType;
        private readonly object _sync = new object();
        private DiscoveryClient _client;
        private bool _isDisposed;

        public Discovery(Type contractType)
        {
            _contractType = contractType;
        }

        public event EventHandler<DiscoveryEventArgs> AgentFound;

        public event EventHandler ScanFinished;

        public void StartScan(TimeSpan duration)
        {
            lock (_sync)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Each scan gets a new client; a second StartScan while a scan runs replaces
                // _client, so the earlier scan's completion returns early and raises nothing.
                var client = new DiscoveryClient(new UdpDiscoveryEndpoint());
                client.FindProgressChanged += (s, e) =>
                {
                    if (!_isDisposed)
                    {
                        AgentFound?.Invoke(this, new DiscoveryEventArgs(e.EndpointDiscoveryMetadata.Address));
                    }
                };
                client.FindCompleted += (s, e) =>
                {
                    lock (_sync)
                    {
                        if (_client != client)
                        {
                            return;
                        }

                        // Clearing _client under the lock lets only one of this handler and
                        // Dispose dispose the client, and after Dispose this handler stops here.
                        _client = null;
                    }

                    ((IDisposable)client).Dispose();
                    ScanFinished?.Invoke(this, EventArgs.Empty);
                };
                _client = client;
                client.FindAsync(new FindCriteria(_contractType) { Duration = duration });
            }
        }

        public void Dispose()
        {
            DiscoveryClient client;
            lock (_sync)
            {
                // The flag is set first, which stops later StartScan calls and further AgentFound
                // events.
                _isDisposed = true;
                client = _client;
                _client = null;
            }

            (client as IDisposable)?.Dispose();
        }

        public class DiscoveryEventArgs : EventArgs
        {
            public DiscoveryEventArgs(EndpointAddress endpointAddress)
            {
                EndpointAddress = endpointAddress;
            }

            public EndpointAddress EndpointAddress { get; }
        }
    }
}
