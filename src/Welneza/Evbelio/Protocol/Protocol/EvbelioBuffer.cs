using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Container for data that will be sent per packet.
    /// Contains buffer that contains data length matching maximum packet size, and namespace, ready for sending.
    /// Also can identify the number of bytes in the data, and provide a stream for underlying data.
    /// </summary>
    public sealed class EvbelioBuffer : IEvbelioBuffer
    {
        /// <summary>
        /// Layout is a 14-byte header, then the UTF-8 namespace bytes, then the data area. The
        /// whole array is allocated once and never resized.
        /// </summary>
        private readonly byte[] _buffer;

        /// <summary>
        /// Create a new buffer.
        /// </summary>
        /// <param name="ns">Namespace to use.</param>
        /// <param name="size">Data length.</param>
        public EvbelioBuffer(string ns, int size = 65535) : this(ns != null ? System.Text.Encoding.UTF8.GetBytes(ns) : null, size)
        {
            
        }

        /// <summary>
        /// The namespace length is fixed at construction, so DataOffset and Count never change for
        /// this instance. A null namespace gives a zero-length namespace, and data starts at byte
        /// 14.
        /// </summary>
        internal EvbelioBuffer(byte[] nsBytes, int size = 65535)
        {
            NamespaceLength = nsBytes != null ? nsBytes.Length : 0;
            // Example: namespace "abc" is 3 bytes, so DataOffset is 17 and the array holds 17 +
            // 65535 = 65552 bytes.
            _buffer = new byte[DataOffset + size];
            if (nsBytes != null)
            {
                for (int i = 0; i < NamespaceLength; i++)
                {
                    // The namespace is written directly after the 14-byte header. The header bytes
                    // are left zeroed here and are filled elsewhere.
                    _buffer[BaseEvbelioConnection.HeaderLength + i] = nsBytes[i];
                }
            }
        }

        /// <summary>
        /// Obtain underlying buffer. 
        /// </summary>
        /// <returns></returns>
        public byte[] GetBuffer()
        {
            // This returns the live array, not a copy. Writes through it change what gets sent,
            // including the header and namespace.
            return _buffer;
        }

        /// <summary>
        /// Obtain stream for buffer.
        /// </summary>
        /// <returns></returns>
        public Stream GetStream()
        {
            // The stream covers only the data area, so position 0 of the stream is data index 0.
            // It writes into this buffer, and its length is fixed at Count.
            return new MemoryStream(_buffer, DataOffset, Count);
        }

        /// <summary>
        /// Size of underlying buffer.
        /// </summary>
        public int BufferLength => _buffer.Length;

        /// <summary>
        /// Size of namespace.
        /// </summary>
        public int NamespaceLength { get; }

        /// <summary>
        /// Offset to start of data in buffer.
        /// </summary>
        public int DataOffset => BaseEvbelioConnection.HeaderLength + NamespaceLength;

        /// <summary>
        /// Return index of first byte of data in array, or -1 if not found.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(byte item)
        {
            // The search covers the whole data area up to the end of the array, not just bytes
            // actually filled. The index returned is a data index, usable with the indexer.
            for (var i = DataOffset; i < _buffer.Length; i++)
            {
                if (_buffer[i] == item)
                {
                    return i - DataOffset;
                }
            }

            return -1;
        }

        /// <summary>
        /// Cannot be called, always throws <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, byte item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cannot be called, always throws <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Indexer for data in buffer, starting at 0 for the first byte.
        /// </summary>
        /// <param name="index"></param>
        public byte this[int index]
        {
            // Index 0 maps to DataOffset. Negative indexes reach into the header or namespace;
            // indexes at or beyond Count throw IndexOutOfRangeException.
            get => _buffer[DataOffset + index];
            set => _buffer[DataOffset + index] = value;
        }

        /// <summary>
        /// Cannot be called, always throws <see cref="NotSupportedException" />.
        /// </summary>
        /// <param name="item"></param>
        public void Add(byte item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cannot be called, always throws <see cref="NotSupportedException" />.
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Check if data is in buffer.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(byte item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Copy sent bytes of data to target array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(byte[] array, int arrayIndex)
        {
            // This always copies all Count bytes, so the target needs at least Count slots from
            // arrayIndex onward.
            for (var i = DataOffset; i < _buffer.Length; i++)
            {
                array[arrayIndex] = _buffer[i];
                arrayIndex++;
            }
        }

        /// <summary>
        /// Cannot be called, always throws <see cref="NotSupportedException" />.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(byte item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Size of buffer usable for data.
        /// </summary>
        public int Count => _buffer.Length - DataOffset;

        /// <summary>
        /// Read-write. Always return false.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Provide enumerator over data in buffer.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<byte> GetEnumerator()
        {
            // The enumeration yields exactly Count bytes, whether or not they were ever written.
            for (var i = DataOffset; i < _buffer.Length; i++)
            {
                yield return _buffer[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
