/*
 * Listens on one end point and turns each accepted socket into a TcpConnection with the current
 * keep-alive settings. Open connections are kept in a locked list. Each is added before
 * ConnectionEstablished is raised. It is removed, with ConnectionClosed raised, when that
 * connection reports its close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Welneza.Common.Utility.Async;

namespace Welneza.Evbelio.Protocol.Network
{
    /// <summary>
    /// Accepts TCP connections on an end point.
    /// </summary>
    public class TcpConnectionListener : INetworkConnectionListener
    {
        private readonly List<INetworkConnection> _connections = new List<INetworkConnection>();
        private readonly TcpListener _listener;

        public TcpConnectionListener(IPEndPoint endPoint)
        {
            _listener = new TcpListener(endPoint);
        }

        /// <summary>
        /// Read for each accepted socket, so a change applies only to connections accepted
        /// afterwards.
        /// </summary>
        public TimeSpan KeepAliveTime { get; set; } = TimeSpan.FromSeconds(30);

        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The end point listened on, with the port given when 0 was asked for.
        /// </summary>
        public IPEndPoint LocalEndPoint => (IPEndPoint)_listener.LocalEndpoint;

        public IList<INetworkConnection> Connections
        {
            get
            {
                lock (_connections)
                    return _connections.ToArray();
            }
        }

        public event EventHandler<NetworkConnectionEventArgs> ConnectionEstablished;

        public event EventHandler<NetworkConnectionEventArgs> ConnectionClosed;

        public void Start()
        {
            _listener.Start();
            AcceptAsync().IgnoreTask();
        }

        public void Stop(bool closeAllConnections, bool closeImmediately)
        {
            _listener.Stop();
            if (closeAllConnections)
            {
                // Closes through the snapshot; each close removes its connection from the list
                // through the handler attached at accept time.
                foreach (var connection in Connections)
                    connection.Close(closeImmediately);
            }
        }

        public override string ToString()
        {
            return $"TCP listener {_listener.LocalEndpoint}";
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = await _listener.AcceptSocketAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException || e is InvalidOperationException)
                {
                    // Stop makes the pending accept fail with one of these exceptions, which ends
                    // the loop.
                    return;
                }

                var connection = new TcpConnection(socket, KeepAliveTime, KeepAliveInterval);
                // Attached before the connection is listed and announced, so a close raised from a
                // ConnectionEstablished handler still removes it.
                connection.ConnectionClosed += (s, e) =>
                {
                    lock (_connections)
                        _connections.Remove(connection);
                    ConnectionClosed?.Invoke(this, new NetworkConnectionEventArgs(connection));
                };
                lock (_connections)
                    _connections.Add(connection);
                ConnectionEstablished?.Invoke(this, new NetworkConnectionEventArgs(connection));
            }
        }
    }
}
