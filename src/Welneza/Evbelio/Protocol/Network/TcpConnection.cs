/*
 * Wraps a connected socket as a network connection. Initialize sets keep-alive, records end points
 * and start time, and wraps the socket in an ObservedStream. A read finding the peer gone, Close
 * and Dispose all report through OnClosed, whose flag raises ConnectionClosed only the first time.
 * Byte counts and the last receive time come from the stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Common.Utility;

namespace Welneza.Evbelio.Protocol.Network
{
    /// <summary>
    /// A TCP connection over a connected socket. ConnectionClosed is raised once per connection:
    /// on Close, on Dispose, or when a read finds the peer gone.
    /// </summary>
    public class TcpConnection : DisposableBase, INetworkConnection
    {
        private Socket _socket;
        private ObservedStream _stream;
        /// <summary>
        /// 0 while open, 1 once ConnectionClosed has been raised; set atomically in OnClosed and
        /// reset by Initialize.
        /// </summary>
        private int _closed;

        /// <summary>
        /// Leaves the connection empty for a derived class that calls Initialize later; until then
        /// IsConnected is false, and Close and Dispose do nothing.
        /// </summary>
        public TcpConnection()
        {
        }

        public TcpConnection(Socket socket, TimeSpan keepAliveTime, TimeSpan keepAliveInterval)
        {
            Initialize(socket, keepAliveTime, keepAliveInterval);
        }

        public string LocalIp { get; private set; }

        public string LocalEndPoint { get; private set; }

        public string RemoteIp { get; private set; }

        public string RemoteEndPoint { get; private set; }

        public string ConnectionDetails => $"TCP {LocalEndPoint} - {RemoteEndPoint}";

        public DateTime ConnectionTimeStampUtc { get; private set; }

        public DateTime? LastReceivedTimeStampUtc => _stream?.LastReceivedTimeStamp;

        public Stream Stream
        {
            get
            {
                CheckDisposed();
                return _stream;
            }
        }

        /// <summary>
        /// False once the closed flag is set, even if the socket still reports Connected.
        /// </summary>
        public bool IsConnected => _closed == 0 && _socket != null && _socket.Connected;

        public long BytesRead => _stream?.BytesRead ?? 0;

        public long BytesWritten => _stream?.BytesWritten ?? 0;

        public event EventHandler ConnectionClosed;

        protected void Initialize(Socket socket, TimeSpan keepAliveTime, TimeSpan keepAliveInterval)
        {
            SetKeepAlive(socket, keepAliveTime, keepAliveInterval);
            LocalEndPoint = socket.LocalEndPoint?.ToString();
            LocalIp = (socket.LocalEndPoint as IPEndPoint)?.Address.ToString();
            RemoteEndPoint = socket.RemoteEndPoint?.ToString();
            RemoteIp = (socket.RemoteEndPoint as IPEndPoint)?.Address.ToString();
            ConnectionTimeStampUtc = DateTime.UtcNow;
            _socket = socket;
            _stream = new ObservedStream(this, socket);
            // Resets the closed flag so the newly wrapped socket can raise ConnectionClosed again.
            _closed = 0;
        }

        public void Close(bool closeImmediately)
        {
            if (_socket == null)
                return;
            // A zero linger time makes the close abortive: unsent data is dropped and the peer
            // gets a reset instead of an orderly shutdown.
            if (closeImmediately)
            {
                // An already disposed socket throws here; that is ignored and the stream is still
                // closed.
                try
                {
                    _socket.LingerState = new LingerOption(true, 0);
                }
                catch (ObjectDisposedException)
                {
                }
            }

            _stream.Close();
            // Raises ConnectionClosed unless a read, Dispose or an earlier Close already did.
            OnClosed();
        }

        protected override void Dispose(bool disposing)
        {
            // Only an initialized connection has a stream; disposing it then reports the close the
            // same way Close does.
            if (disposing && _stream != null)
            {
                _stream.Dispose();
                OnClosed();
            }
        }

        public override string ToString()
        {
            return RemoteEndPoint ?? base.ToString();
        }

        private void OnClosed()
        {
            // Only the call that changes the flag from 0 to 1 raises the event, so concurrent
            // callers raise it once.
            if (Interlocked.Exchange(ref _closed, 1) == 0)
                ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keep-alive on; the intervals only where the platform takes them.
        /// </summary>
        private static void SetKeepAlive(Socket socket, TimeSpan keepAliveTime, TimeSpan keepAliveInterval)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            // Three 32-bit values in machine byte order, as the keep-alive control takes them: 1
            // to switch it on, then idle time and probe interval in milliseconds; the listener's
            // 30 s and 5 s become 30000 and 5000.
            var values = new byte[12];
            BitConverter.GetBytes(1).CopyTo(values, 0);
            BitConverter.GetBytes((uint)keepAliveTime.TotalMilliseconds).CopyTo(values, 4);
            BitConverter.GetBytes((uint)keepAliveInterval.TotalMilliseconds).CopyTo(values, 8);
            try
            {
                // Platforms without this control throw one of the filtered exceptions; keep-alive
                // then stays on with the platform's own intervals.
                socket.IOControl(IOControlCode.KeepAliveValues, values, null);
            }
            catch (Exception e) when (e is NotSupportedException || e is NotImplementedException || e is SocketException || e is PlatformNotSupportedException)
            {
            }
        }

        /// <summary>
        /// Tells its connection when a read finds the peer gone.
        /// </summary>
        private sealed class ObservedStream : BlockingNetworkStream
        {
            private readonly TcpConnection _connection;

            public ObservedStream(TcpConnection connection, Socket socket) : base(socket, true)
            {
                _connection = connection;
            }

            public override int Read(byte[] buffer, int offset, int size)
            {
                // The filter runs Failed before the stack unwinds and always returns false, so the
                // exception passes on unchanged and the catch body never runs.
                try
                {
                    // A read of 0 bytes means the peer closed its side, so the connection is told
                    // before the 0 is returned.
                    return Observed(base.Read(buffer, offset, size));
                }
                catch (Exception e) when (Failed(e))
                {
                    throw;
                }
            }

            public override int EndRead(IAsyncResult asyncResult)
            {
                try
                {
                    return Observed(base.EndRead(asyncResult));
                }
                catch (Exception e) when (Failed(e))
                {
                    throw;
                }
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                try
                {
                    return Observed(await base.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false));
                }
                catch (Exception e) when (Failed(e))
                {
                    throw;
                }
            }

            private int Observed(int result)
            {
                if (result == 0)
                    _connection.OnClosed();
                return result;
            }

            /// <summary>
            /// Tells the connection of a read that failed because the socket is gone; never
            /// catches the exception.
            /// </summary>
            private bool Failed(Exception e)
            {
                // Only I/O errors and a disposed stream count as the peer gone; other exceptions
                // pass without closing.
                if (e is IOException || e is ObjectDisposedException)
                    _connection.OnClosed();
                return false;
            }
        }
    }
}
