/*
 * Binary encoding followed by TCP transport, with quotas and buffers at their largest. The
 * protected constructor lets a derived binding choose the transfer mode and receive limit.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Welneza.Rpc.Wcf.Bindings
{
    /// <summary>
    /// Binary messages over TCP with large quotas, buffered.
    /// </summary>
    public class LargeBinaryTcpBinding : CustomBinding
    {
        public const int MaxMessageSize = int.MaxValue;

        public LargeBinaryTcpBinding() : this(TransferMode.Buffered, MaxMessageSize)
        {
        }

        protected LargeBinaryTcpBinding(TransferMode transferMode, long maxReceivedMessageSize)
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            encoding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            Elements.Add(encoding);
            // In buffered mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, which
            // the default constructor keeps at int.MaxValue.
            Elements.Add(new TcpTransportBindingElement
            {
                TransferMode = transferMode,
                MaxReceivedMessageSize = maxReceivedMessageSize,
                MaxBufferSize = MaxMessageSize,
                MaxBufferPoolSize = MaxMessageSize
            });
        }
    }
}
