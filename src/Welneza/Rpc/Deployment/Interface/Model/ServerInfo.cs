/*
 * Carries a deployment server's id and description as a data contract.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    public class ServerInfo
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
