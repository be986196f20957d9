using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    public class InstanceInfo
    {
        /// <summary>
        /// Content hash of the instance: its download id and folder name.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsActual { get; set; }
    }
}
