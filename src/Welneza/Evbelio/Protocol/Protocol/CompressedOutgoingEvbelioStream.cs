/*
 * Deflates outgoing stream data before the base class cuts it into blocks and sends them. With
 * PerStream compression, one deflater for the whole stream writes its output through a delegate
 * stream into WriteData, and Encode passes those blocks through unchanged. Otherwise Write chunks
 * raw bytes and Encode deflates each block on its own. Flush and Dispose first push the deflater's
 * pending output into the current chunk, then the base class sends it.
 */
using System.IO;
using System.IO.Compression;
using Welneza.Evbelio.Protocol.Utility;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Deflates the data: each block on its own (PerPacket), or the stream as a whole (PerStream).
    /// </summary>
    public class CompressedOutgoingEvbelioStream : OutgoingEvbelioStream
    {
        private readonly DeflateStream _deflater;
        private readonly object _deflaterLock = new object();

        public CompressedOutgoingEvbelioStream(EvbelioStream stream, string ns, int maxChunkSize, int maxNagleDelayInMs, int maxNagleSize, StreamCompression compression, IThrottle throttle)
            : base(stream, ns, maxChunkSize, maxNagleDelayInMs, maxNagleSize, false, throttle)
        {
            // The deflater's output goes to WriteData, and the delegate stream is left open when
            // the deflater is disposed.
            if (compression == StreamCompression.PerStream)
                _deflater = new DeflateStream(new DelegateStream(null, WriteData), CompressionMode.Compress, true);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_deflater == null)
            {
                WriteData(buffer, offset, count);
                return;
            }

            lock (_deflaterLock)
                _deflater.Write(buffer, offset, count);
        }

        protected override byte[] Encode(byte[] chunk, int length, out int encodedLength)
        {
            if (_deflater != null)
                return base.Encode(chunk, length, out encodedLength);

            using (var deflated = new MemoryStream())
            {
                using (var deflater = new DeflateStream(deflated, CompressionMode.Compress, true))
                    deflater.Write(chunk, 0, length);
                // GetBuffer can return an array longer than the data, so the byte count is passed
                // back in encodedLength.
                encodedLength = (int)deflated.Length;
                return deflated.GetBuffer();
            }
        }

        protected override void OnFlushing()
        {
            if (_deflater != null)
            {
                lock (_deflaterLock)
                    _deflater.Flush();
            }
        }

        protected override void OnDisposing()
        {
            if (_deflater != null)
            {
                lock (_deflaterLock)
                    _deflater.Dispose();
            }
        }
    }
}
