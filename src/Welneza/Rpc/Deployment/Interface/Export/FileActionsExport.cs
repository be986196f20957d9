using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Export
{
    /// <summary>
    /// The files an export or import moves, by name.
    /// </summary>
    [DataContract(Namespace = "urn:Welneza.Rpc.Configuration")]
    public class FileActionsExport
    {
        [DataMember]
        public List<string> Files { get; set; } = new List<string>();
    }
}
