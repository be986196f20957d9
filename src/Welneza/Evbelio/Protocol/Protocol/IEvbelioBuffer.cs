using System.Collections.Generic;
using System.IO;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// The data of one block as a list of bytes, over a buffer that also holds its header and
    /// namespace.
    /// </summary>
    public interface IEvbelioBuffer : IList<byte>
    {
        byte[] GetBuffer();

        Stream GetStream();

        int BufferLength { get; }

        int NamespaceLength { get; }

        int DataOffset { get; }
    }
}
