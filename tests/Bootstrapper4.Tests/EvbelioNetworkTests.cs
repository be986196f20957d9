/*
 * Runs the plain TCP and TLS connection layers over loopback, with listeners bound to port 0 so
 * the OS chooses a free port. In each test a listener is started and a client connects through
 * AcceptedAsync, which waits for the listener's ConnectionEstablished event and returns the server
 * side. Bytes written on one side are read on the other with a loop that tolerates partial reads.
 * The TCP test checks counters, endpoints and close events, and the TLS test wraps the same TCP
 * listener in an SslConnectionListener to check whitelisting, an allowed invalid certificate and a
 * refused handshake; both stop the listener in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol.Network;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class EvbelioNetworkTests
    {
        /// <summary>
        /// Passed as both time span arguments of every ConnectAsync call.
        /// </summary>
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(30);

        private class TestCertificateProvider : ICertificateProvider
        {
            /// <summary>
            /// Loaded once from the TestData folder of the test output directory; the same instance
            /// serves the TLS listener and supplies the public key that the first client
            /// whitelists.
            /// </summary>
            public static readonly X509Certificate2 Certificate = new X509Certificate2(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "evbelio-test.pfx"), "test");

            public Task<X509Certificate2> GetCertificateAsync(CancellationToken cancellationToken) => Task.FromResult(Certificate);
        }

        /// <summary>
        /// Subscribes before running connect so that an acceptance raised during connect is not
        /// missed, and TrySetResult keeps only the first connection. The Assert.Same fails the test
        /// when the 5000 ms delay wins the WhenAny race, meaning nothing was accepted in time.
        /// </summary>
        private static async Task<INetworkConnection> AcceptedAsync(INetworkConnectionListener listener, Func<Task> connect)
        {
            var accepted = new TaskCompletionSource<INetworkConnection>();
            listener.ConnectionEstablished += (s, e) => accepted.TrySetResult(e.Connection);
            await connect();
            var first = await Task.WhenAny(accepted.Task, Task.Delay(5000));
            Assert.Same(accepted.Task, first);
            return accepted.Task.Result;
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than requested, so this loops until length bytes have
        /// arrived or a read returns 0 at end of stream. On an early end it decodes only the bytes
        /// actually read, which is how a closed peer yields an empty string.
        /// </summary>
        private static string Read(Stream stream, int length)
        {
            var buffer = new byte[length];
            var read = 0;
            while (read < length)
            {
                var n = stream.Read(buffer, read, length - read);
                if (n == 0)
                    break;
                read += n;
            }

            return Encoding.ASCII.GetString(buffer, 0, read);
        }

        [Fact]
        public async Task TcpConnectionsExchangeBytesAndReportTheirClose()
        {
            // Port 0 is resolved by the OS at Start, so the client later reads
            // listener.LocalEndPoint.Port.
            var listener = new TcpConnectionListener(new IPEndPoint(IPAddress.Loopback, 0));
            var serverClosed = 0;
            // Interlocked is used because close events may be raised on another thread than the
            // test.
            listener.ConnectionClosed += (s, e) => Interlocked.Increment(ref serverClosed);
            listener.Start();
            try
            {
                var client = new TcpClientConnection();
                var clientClosed = 0;
                client.ConnectionClosed += (s, e) => Interlocked.Increment(ref clientClosed);
                var server = await AcceptedAsync(listener, () => client.ConnectAsync("127.0.0.1", listener.LocalEndPoint.Port, KeepAlive, KeepAlive));

                client.Stream.Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
                Assert.Equal("ping", Read(server.Stream, 4));
                server.Stream.Write(Encoding.ASCII.GetBytes("pong!"), 0, 5);
                Assert.Equal("pong!", Read(client.Stream, 5));

                // Counters are kept per side: the client wrote 4 bytes and read the 5 of the
                // reply, and the server read the 4 of the request.
                Assert.Equal(4, client.BytesWritten);
                Assert.Equal(5, client.BytesRead);
                Assert.Equal(4, server.BytesRead);
                Assert.NotNull(server.LastReceivedTimeStampUtc);
                Assert.Equal("127.0.0.1", client.RemoteIp);
                Assert.Equal(client.LocalEndPoint, server.RemoteEndPoint);
                Assert.Single(listener.Connections);

                // After the client closes, the server's one-byte read finds end of stream, each
                // close event has fired exactly once and the listener no longer lists the
                // connection.
                client.Close(false);
                client.Dispose();
                Assert.Equal(string.Empty, Read(server.Stream, 1));
                Assert.Equal(1, clientClosed);
                Assert.Equal(1, serverClosed);
                Assert.Null(client.Hostname);
                Assert.Empty(listener.Connections);
            }
            finally
            {
                listener.Stop(true, true);
            }
        }

        [Fact]
        public async Task TlsSecuresBothSidesAndReportsARefusedCertificate()
        {
            var baseListener = new TcpConnectionListener(new IPEndPoint(IPAddress.Loopback, 0));
            var listener = new SslConnectionListener(baseListener, new TestCertificateProvider());
            listener.Start();
            // Stopping and starting again checks that the listener can be restarted after a full
            // stop.
            listener.Stop(true, true);
            listener.Start();
            try
            {
                // Connects plain TCP first and then wraps it, running configure before the client
                // handshake so that whitelist entries and policy flags are in place when the
                // server certificate is checked. Configure also hands the SslConnection out, which
                // lets the refused case inspect it after the handshake throws.
                async Task<SslConnection> ConnectAsync(Action<SslConnection> configure)
                {
                    var tcp = new TcpClientConnection();
                    await tcp.ConnectAsync("127.0.0.1", baseListener.LocalEndPoint.Port, KeepAlive, KeepAlive);
                    var ssl = new SslConnection(tcp);
                    configure(ssl);
                    await ssl.InitializeClientAsync("evbelio-test");
                    return ssl;
                }

                SslConnection client = null;
                // client is assigned inside the connect callback, which AcceptedAsync awaits
                // before waiting for acceptance, so it is set when the call returns.
                var server = await AcceptedAsync(listener, async () => client = await ConnectAsync(c => c.WhitelistedCertificates.Add(TestCertificateProvider.Certificate.GetPublicKeyString())));
                Assert.IsType<SslConnection>(server);
                Assert.Same(server, Assert.Single(listener.Connections));
                Assert.NotNull(client.UsedWhitelistedCertificate);
                await client.Stream.WriteAsync(Encoding.ASCII.GetBytes("secret"), 0, 6);
                Assert.Equal("secret", Read(server.Stream, 6));
                Assert.EndsWith("[secured]", server.ConnectionDetails);
                client.Dispose();

                // With AllowInvalidServerCertificate the handshake succeeds while the policy error
                // text is still recorded.
                using (var allowed = await ConnectAsync(c => c.AllowInvalidServerCertificate = true))
                {
                    Assert.Contains("Got SSL policy error(s)", allowed.CertificateError);
                }

                SslConnection refused = null;
                // With neither a whitelist entry nor the allowance the handshake throws, so the
                // connection is only reachable through the reference captured by configure.
                await Assert.ThrowsAnyAsync<AuthenticationException>(() => ConnectAsync(c => refused = c));
                Assert.Contains("Got SSL policy error(s)", refused.CertificateError);
                Assert.Null(refused.UsedWhitelistedCertificate);
            }
            finally
            {
                listener.Stop(true, true);
            }
        }
    }
}
