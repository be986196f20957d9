/*
 * Adds SSL to connections accepted by another listener before announcing them to its own
 * subscribers. Start hooks the base listener's established and closed events and then starts it.
 * Each new raw connection is wrapped in an SslConnection, set up as a server with a certificate
 * from the provider, and kept in a locked list. The closed handler finds the matching entry by the
 * raw connection or by the wrapper around it, removes it, raises ConnectionClosed and disposes it.
 * Stop only forwards to the base listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol;

namespace Welneza.Evbelio.Protocol.Network
{
    public class SslConnectionListener : INetworkConnectionListener
    {
        private readonly IList<INetworkConnection> _connections = new List<INetworkConnection>();
        private readonly INetworkConnectionListener _baseListener;
        private readonly ICertificateProvider _certificateProvider;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public SslConnectionListener(INetworkConnectionListener baseListener, ICertificateProvider certificateProvider)
        {
            _baseListener = baseListener;
            _certificateProvider = certificateProvider;
        }

        public bool AllowInsecureConnections { get; set; }

        public IList<INetworkConnection> Connections
        {
            get
            {
                lock (_connections)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while the
                    // handlers add or remove entries.
                    INetworkConnection[] connections = new INetworkConnection[_connections.Count];

                    _connections.CopyTo(connections, 0);
                    return connections;
                }
            }
        }

        public void Start()
        {
            // A restart after Stop subscribes once only.
            _baseListener.ConnectionEstablished -= OnConnectionEstablished;
            _baseListener.ConnectionClosed -= OnConnectionClosed;
            _baseListener.ConnectionEstablished += OnConnectionEstablished;
            _baseListener.ConnectionClosed += OnConnectionClosed;
            // Handlers are attached before the base listener starts, so no early connection event
            // is missed.
            _baseListener.Start();
        }

        public void Stop(bool closeAllConnections, bool closeImmediately)
        {
            // The handlers stay attached here; Start removes them before adding them again.
            _baseListener.Stop(closeAllConnections, closeImmediately);
        }

        public event EventHandler<NetworkConnectionEventArgs> ConnectionEstablished;

        public event EventHandler<NetworkConnectionEventArgs> ConnectionClosed;

        public override string ToString()
        {
            return $"{_baseListener} [secured]";
        }

        /// <summary>
        /// Any exception from fetching the certificate or from InitializeServer reaches the outer
        /// catch, which logs a warning, disposes the raw connection and returns, so nothing is
        /// added and no event is raised.
        /// </summary>
        private async void OnConnectionEstablished(object sender, NetworkConnectionEventArgs e)
        {
            SslConnection connection = new SslConnection(e.Connection);
            INetworkConnection protectedConnection = null;

            try
            {
                connection.RemoteCertificateValidationCallback =
                    (s, certificate, chain, sslPolicyErrors) => true;

                try
                {
                    X509Certificate2 certificate = await _certificateProvider.GetCertificateAsync(CancellationToken.None).ConfigureAwait(false);
                    // When InitializeServer returns true, the SSL wrapper is registered; when it
                    // returns false, the plain base connection is registered instead.
                    protectedConnection = connection.InitializeServer(certificate, AllowInsecureConnections) ? connection : e.Connection;
                }
                catch (Exception) when (protectedConnection != null)
                {
                }
            }
            catch (Exception exception)
            {
                if (Log.IsWarnEnabled)
                {
                    Log.Warn($"Connection '{e.Connection.ConnectionDetails}' cannot authenticate SSL: {exception.Message}");
                }
                (e.Connection as IDisposable)?.Dispose();
                return;
            }

            // The entry is added before subscribers are told, so a close that arrives during their
            // handling can still find it.
            lock (_connections)
            {
                _connections.Add(protectedConnection);
            }
            ConnectionEstablished?.Invoke(this, new NetworkConnectionEventArgs(protectedConnection));
        }

        private void OnConnectionClosed(object sender, NetworkConnectionEventArgs e)
        {
            INetworkConnection protectedConnection;
            lock (_connections)
            {
                // A closed raw connection matches either itself or the SslConnection whose
                // BaseConnection it is; SingleOrDefault throws if two entries match.
                protectedConnection = _connections.SingleOrDefault(c => ReferenceEquals(c, e.Connection)
                                                                        || (c is SslConnection && ReferenceEquals(((SslConnection) c).BaseConnection, e.Connection)));
                // Connections that failed authentication or were already removed are ignored, so a
                // repeated close event does nothing.
                if (protectedConnection == null)
                {
                    return;
                }
                _connections.Remove(protectedConnection);
            }

            // Raised outside the lock, and the connection is disposed only after subscribers have
            // run.
            ConnectionClosed?.Invoke(this, new NetworkConnectionEventArgs(protectedConnection));

            (protectedConnection as IDisposable)?.Dispose();
        }
    }
}
