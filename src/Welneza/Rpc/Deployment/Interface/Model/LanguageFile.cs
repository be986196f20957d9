/*
 * Names a language file in a deployment data contract.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    public class LanguageFile
    {
        [DataMember]
        public string Name { get; set; }
    }
}
