/*
 * Carries an agent's id and its state, as a string, in a data contract.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface
{
    [DataContract(Namespace = "urn:Welneza.Rpc.AgentMonitor")]
    public class AgentStateInfo
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string State { get; set; }
    }
}
