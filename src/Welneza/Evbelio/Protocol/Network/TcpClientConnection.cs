/*
 * Opens an outgoing TCP connection, directly or through an HTTP proxy, and passes the socket to
 * the base class through Initialize. ConnectAsync tries the proxy path first when Proxy is set.
 * That path returns null for an IPv6 literal host, when the proxy does not apply, or when the
 * response has no stream, and a null result makes it fall back to a direct connect. The proxy path
 * sends a CONNECT request and reads the underlying socket out of the response stream by
 * reflection. Hostname and Port are set after success and cleared when the connection closes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Welneza.Evbelio.Protocol.Network
{
    public class TcpClientConnection : TcpConnection
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public TcpClientConnection()
        {
            // Clearing these on close keeps the object from reporting an endpoint it is no longer
            // connected to.
            ConnectionClosed += (sender, args) =>
            {
                Hostname = null;
                Port = 0;
            };
        }

        public string Hostname { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Defines the used Proxy. Currently only HTTP proxies are supported.
        /// </summary>
        public IWebProxy Proxy { get; set; }

        public bool AllowProxyCredentialDialog { get; set; }

        public async Task ConnectAsync(string hostname, int port, TimeSpan keepAliveTime, TimeSpan keepAliveInterval, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Checked before any socket is created, so an already cancelled token costs nothing.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            Socket socket = null;
            try
            {
                if (Proxy != null)
                {
                    socket = await ConnectViaProxyAsync(hostname, port, cancellationToken).ConfigureAwait(false);
                }

                // A null result from the proxy path means no proxy applies, so the direct connect
                // is used.
                if (socket == null)
                {
                    socket = await ConnectInternalAsync(hostname, port, cancellationToken).ConfigureAwait(false);
                }
                
                // Checked again after connecting; the throw lands in the catch, which disposes the
                // new socket.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception)
            {
                socket?.Dispose();
                throw;
            }

            // Hostname and Port are only recorded once Initialize has taken the socket.
            Initialize(socket, keepAliveTime, keepAliveInterval);
            Hostname = hostname;
            Port = port;

            if (Log.IsInfoEnabled)
            {
                Log.Info($"Established TCP connection to {hostname}:{port}.");
            }
        }

        private async Task<Socket> ConnectViaProxyAsync(string hostname, int port, CancellationToken cancellationToken)
        {
            IPAddress ipHost;
            // IPv6 literals skip the proxy: "::1" parses with family InterNetworkV6, so the method
            // returns null and the caller connects directly.
            if (IPAddress.TryParse(hostname, out ipHost) && ipHost.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return null;
            }
            var uriHost = new Uri($"https://{hostname}:{port}");
            Uri uri = Proxy?.GetProxy(uriHost);
            // GetProxy returns the target itself when the host is bypassed.
            if (uri == uriHost || uri == null) // When there is no proxy, although one is configured.
            {
                return null;
            }
            if (Log.IsInfoEnabled)
            {
                Log.Info($"Connecting to {hostname}:{port} via proxy {uri}.");
            }
            // Builds a proxy for just the resolved address, carrying the configured credentials.
            var webProxy = new WebProxy(uri) {Credentials = Proxy.Credentials};
            return await ConnectInternalViaProxyAsync(uriHost, webProxy, cancellationToken);
        }

        private Task<Socket> ConnectInternalAsync(string hostname, int port, CancellationToken cancellationToken = default(CancellationToken))
        {
            var taskCompletionResult = new TaskCompletionSource<Socket>();
            var socket = new Socket(hostname.IndexOf(":", StringComparison.InvariantCulture) >= 0 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The callback completes the task with the connected socket or with the exception from
            // EndConnect.
            socket.BeginConnect(hostname, port, ar =>
            {
                try
                {
                    socket.EndConnect(ar);
                    taskCompletionResult.TrySetResult(socket);
                }
                catch (Exception exception)
                {
                    taskCompletionResult.TrySetException(exception);
                }
            }, null);

            // TrySetCanceled succeeds only while the connect is still pending, and only then is
            // the socket disposed; a socket that already connected is left to the caller.
            cancellationToken.Register(() =>
            {
                if (taskCompletionResult.TrySetCanceled())
                {
                    socket.Dispose();
                }
            });
            return taskCompletionResult.Task;
        }

        private async Task<Socket> ConnectInternalViaProxyAsync(Uri uriHost, IWebProxy webProxy, CancellationToken cancellationToken)
        {
            Socket socket = null;
            WebRequest request = WebRequest.Create(uriHost);
            request.Proxy = webProxy;
            request.Method = "CONNECT";
            // The request is aborted on cancellation only while no socket has been obtained.
            cancellationToken.Register(() =>
            {
                if (socket == null)
                {
                    request.Abort();
                }
            });
            WebResponse response = await request.GetResponseAsync().ConfigureAwait(false);
            var responseStream = response.GetResponseStream();
            // A missing stream gives null, which makes ConnectAsync connect directly.
            if (responseStream == null)
            {
                return null;
            }
            // After a successful CONNECT, Proxy is replaced by the resolved single-address proxy.
            Proxy = webProxy;
            socket = GetSocketFromResponseStream(responseStream);
            return socket;
        }

        private static Socket GetSocketFromResponseStream(Stream stream)
        {
            // Walks the non-public Connection, NetworkStream and Socket properties of the
            // runtime's response stream types to reach the tunnelled socket.
            var connection = stream.GetType().GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(stream, null);
            var networkStream = connection.GetType().GetProperty("NetworkStream", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection, null);
            return (Socket) networkStream.GetType().GetProperty("Socket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(networkStream, null);
        }
    }
}
