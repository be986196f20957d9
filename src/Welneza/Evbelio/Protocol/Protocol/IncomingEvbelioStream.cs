/*
 * Collects the blocks the connection hands to Receive and serves them to readers as one continuous
 * byte stream. Receive inflates each block flagged as compressed on its own. The first block
 * flagged as stream-compressed sets up an inflater that pulls its input through ReadReceived, and
 * from then on Read goes through that inflater. The queue is shared by the receiving thread and
 * readers under its own monitor: Receive and Complete pulse it, and Read and ReadReceived wait on
 * it. Dispose unregisters the stream from the connection by its key and completes it, so any
 * blocked reader wakes up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// The data a peer sends in a stream, as the blocks arrive. Read waits for data and gives 0
    /// once the peer has ended the stream; compressed blocks are inflated. Dispose unregisters it.
    /// </summary>
    public class IncomingEvbelioStream : Stream
    {
        private readonly BaseEvbelioConnection _connection;
        private readonly KeyValuePair<EvbelioAddress, int> _key;
        private readonly Queue<byte[]> _chunks = new Queue<byte[]>();
        private byte[] _current;
        private int _currentOffset;
        private bool _isComplete;
        private bool _isDisposed;
        private Stream _inflater;

        internal IncomingEvbelioStream(BaseEvbelioConnection connection, KeyValuePair<EvbelioAddress, int> key)
        {
            _connection = connection;
            _key = key;
        }

        public override bool CanRead => !_isDisposed;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);
            lock (_chunks)
            {
                // The first block tells whether the stream is compressed as a whole.
                while (_inflater == null && _chunks.Count == 0 && (_current == null || _currentOffset == _current.Length) && !_isComplete)
                    Monitor.Wait(_chunks);
            }

            // The inflater is checked only after the wait, because it is created when the first
            // stream-compressed block arrives.
            return _inflater != null ? _inflater.Read(buffer, offset, count) : ReadReceived(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        internal void Receive(byte[] data, byte flags)
        {
            // An empty block adds nothing to the queue, but it may still carry the end-of-stream
            // flag.
            if (data.Length > 0)
            {
                if ((flags & BaseEvbelioConnection.CompressedFlag) != 0)
                {
                    using (var inflated = new MemoryStream())
                    {
                        using (var inflater = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                            inflater.CopyTo(inflated);
                        data = inflated.ToArray();
                    }
                }

                lock (_chunks)
                {
                    // Only the first stream-compressed block creates the inflater, which then
                    // reads the raw queued blocks, this one included, through ReadReceived.
                    if ((flags & BaseEvbelioConnection.StreamCompressedFlag) != 0 && _inflater == null)
                        _inflater = new DeflateStream(new DelegateStream(ReadReceived, null), CompressionMode.Decompress);
                    _chunks.Enqueue(data);
                    Monitor.PulseAll(_chunks);
                }
            }

            // This is checked after the data is queued, so a reader gets the last block before
            // ReadReceived returns 0.
            if ((flags & BaseEvbelioConnection.EndOfStreamFlag) != 0)
                Complete();
        }

        internal void Complete()
        {
            lock (_chunks)
            {
                _isComplete = true;
                Monitor.PulseAll(_chunks);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                // Setting the flag first makes any later Dispose call do nothing; Complete then
                // wakes any reader waiting in Read or ReadReceived.
                _isDisposed = true;
                _connection.UnregisterIncomingStream(_key);
                Complete();
            }

            base.Dispose(disposing);
        }

        private int ReadReceived(byte[] buffer, int offset, int count)
        {
            lock (_chunks)
            {
                // The loop runs until a block has unread bytes: it takes the next queued block,
                // returns 0 once the queue is empty and the stream is complete, or waits for
                // Receive. For example, with 10 bytes left in the current block and count 4096, n
                // is 10, so a single read never spans two blocks.
                while (_current == null || _currentOffset == _current.Length)
                {
                    if (_chunks.Count > 0)
                    {
                        _current = _chunks.Dequeue();
                        _currentOffset = 0;
                    }
                    else if (_isComplete)
                    {
                        return 0;
                    }
                    else
                    {
                        Monitor.Wait(_chunks);
                    }
                }

                var n = Math.Min(count, _current.Length - _currentOffset);
                Buffer.BlockCopy(_current, _currentOffset, buffer, offset, n);
                _currentOffset += n;
                return n;
            }
        }
    }
}
