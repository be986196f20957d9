/*
 * Sends a file as a streamed message, with its name in a header and its content as the body.
 */
using System.IO;
using System.ServiceModel;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [MessageContract]
    public class FileStreamImExportInfo
    {
        [MessageHeader]
        public string FileName { get; set; }

        [MessageBodyMember]
        public Stream Stream { get; set; }
    }
}
