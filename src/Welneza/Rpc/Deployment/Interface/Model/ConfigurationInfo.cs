/*
 * Carries the configuration's modules as strings in a data contract.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Configuration")]
    public class ConfigurationInfo
    {
        [DataMember]
        public string[] Modules { get; set; }
    }
}
