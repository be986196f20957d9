/*
 * Sends a stream as the message body, with a session Guid and a name carried beside it in headers.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [MessageContract]
    public class SessionNameAndStream
    {
        [MessageHeader]
        public Guid SessionId { get; set; }

        [MessageHeader]
        public string Name { get; set; }

        [MessageBodyMember]
        public Stream Stream { get; set; }
    }
}
