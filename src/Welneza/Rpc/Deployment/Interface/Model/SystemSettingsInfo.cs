/*
 * Carries the system name in a configuration data contract.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Configuration")]
    public class SystemSettingsInfo
    {
        [DataMember]
        public string SystemName { get; set; }
    }
}
