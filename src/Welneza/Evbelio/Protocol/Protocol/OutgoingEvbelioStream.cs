using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Common.Utility.Async;
using Welneza.Evbelio.Protocol.Utility;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Writes data into a stream to a peer, in blocks of at most maxChunkSize bytes. A block goes
    /// out when full, on Flush, or when written data waited maxNagleDelayInMs (0: at once,
    /// negative: only when full or flushed) or reached maxNagleSize. Dispose sends what is left
    /// and ends the stream.
    /// </summary>
    public abstract class OutgoingEvbelioStream : Stream
    {
        private readonly EvbelioStream _stream;
        private readonly string _ns;
        private readonly int _maxChunkSize;
        private readonly int _maxNagleDelayInMs;
        private readonly int _maxNagleSize;
        private readonly IThrottle _throttle;
        private readonly bool _leaveOpen;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly Timer _nagleTimer;
        private readonly object _sync = new object();
        private byte[] _chunk;
        private int _length;
        private int _isDisposed;

        protected OutgoingEvbelioStream(EvbelioStream stream, string ns, int maxChunkSize, int maxNagleDelayInMs, int maxNagleSize, bool leaveOpen, IThrottle throttle)
        {
            _leaveOpen = leaveOpen;
            _stream = stream;
            _ns = ns;
            _maxChunkSize = maxChunkSize;
            _maxNagleDelayInMs = maxNagleDelayInMs;
            _maxNagleSize = maxNagleSize;
            _throttle = throttle;
            _nagleTimer = new Timer(_ => Task.Run(() =>
            {
                OnFlushing();
                return SendAsync();
            }).IgnoreTask());
        }

        public int StreamId => _stream.StreamId;

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => _isDisposed == 0;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
            OnFlushing();
            SendAsync().GetAwaiter().GetResult();
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>
        /// Data as it goes into blocks: deflated per block, or not at all.
        /// </summary>
        protected virtual byte[] Encode(byte[] chunk, int length, out int encodedLength)
        {
            encodedLength = length;
            return chunk;
        }

        /// <summary>
        /// Puts bytes into blocks, sending each block that fills up.
        /// </summary>
        protected void WriteData(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                bool full;
                int n;
                lock (_sync)
                {
                    if (_chunk == null)
                        _chunk = new byte[_maxChunkSize];
                    n = Math.Min(count, _maxChunkSize - _length);
                    Buffer.BlockCopy(buffer, offset, _chunk, _length, n);
                    _length += n;
                    full = _length == _maxChunkSize;
                }

                offset += n;
                count -= n;
                if (full)
                    SendAsync().GetAwaiter().GetResult();
            }

            if (_maxNagleDelayInMs == 0 || (_maxNagleSize > 0 && _length >= _maxNagleSize))
                SendAsync().GetAwaiter().GetResult();
            else if (_maxNagleDelayInMs > 0 && _isDisposed == 0)
                _nagleTimer.Change(_maxNagleDelayInMs, Timeout.Infinite);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                _nagleTimer.Dispose();
                // Once the command has let go of the stream, what is still buffered cannot go out.
                if (!_stream.IsDisposed)
                {
                    OnDisposing();
                    SendAsync().GetAwaiter().GetResult();
                }

                if (!_leaveOpen)
                    _stream.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes what is still held before the stream ends.
        /// </summary>
        protected virtual void OnDisposing()
        {
        }

        /// <summary>
        /// Writes what is still held before buffered data goes out.
        /// </summary>
        protected virtual void OnFlushing()
        {
        }

        private async Task SendAsync()
        {
            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                byte[] chunk;
                int length;
                lock (_sync)
                {
                    chunk = _chunk;
                    length = _length;
                    _chunk = null;
                    _length = 0;
                }

                if (length == 0)
                    return;

                var data = Encode(chunk, length, out var encodedLength);
                var buffer = new EvbelioBuffer(_ns, encodedLength);
                Buffer.BlockCopy(data, 0, buffer.GetBuffer(), buffer.DataOffset, encodedLength);
                if (_throttle != null)
                    await _throttle.ThrottleAsync(encodedLength, CancellationToken.None).ConfigureAwait(false);
                await _stream.SendEvbelioBufferAsync(buffer, encodedLength).ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }
    }

    /// <summary>
    /// Sends the data as it is written; with leaveOpen, disposing it does not end the stream.
    /// </summary>
    public class DirectOutgoingEvbelioStream : OutgoingEvbelioStream
    {
        public DirectOutgoingEvbelioStream(EvbelioStream stream, string ns, int maxChunkSize, int maxNagleDelayInMs, int maxNagleSize, bool leaveOpen, IThrottle throttle)
            : base(stream, ns, maxChunkSize, maxNagleDelayInMs, maxNagleSize, leaveOpen, throttle)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteData(buffer, offset, count);
        }
    }
}
