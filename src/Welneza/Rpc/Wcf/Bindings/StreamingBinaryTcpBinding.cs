using System.ServiceModel;

namespace Welneza.Rpc.Wcf.Bindings
{
    /// <summary>
    /// Binary messages over TCP, streamed, for the *Streams contracts.
    /// </summary>
    public class StreamingBinaryTcpBinding : LargeBinaryTcpBinding
    {
        public StreamingBinaryTcpBinding() : base(TransferMode.Streamed, long.MaxValue)
        {
        }
    }
}
