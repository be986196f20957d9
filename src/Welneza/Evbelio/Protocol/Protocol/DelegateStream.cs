/*
 * Adapts a pair of delegates to the Stream API, so a DeflateStream can push its output into
 * Evbelio chunking code or pull its input from it. Either delegate may be null, which turns that
 * direction off through CanRead or CanWrite and makes Read or Write throw NotSupportedException.
 * Seeking, Length and Position are never supported.
 */
using System;
using System.IO;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// A forward-only stream that reads or writes through a delegate, to put a deflate stream in
    /// front of or behind the data of an Evbelio stream.
    /// </summary>
    internal sealed class DelegateStream : Stream
    {
        private readonly Func<byte[], int, int, int> _read;
        private readonly Action<byte[], int, int> _write;

        public DelegateStream(Func<byte[], int, int, int> read, Action<byte[], int, int> write)
        {
            _read = read;
            _write = write;
        }

        public override bool CanRead => _read != null;

        public override bool CanSeek => false;

        public override bool CanWrite => _write != null;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => (_read ?? throw new NotSupportedException())(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => (_write ?? throw new NotSupportedException())(buffer, offset, count);

        /// <summary>
        /// Nothing is buffered here, so Flush has nothing to pass on.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
