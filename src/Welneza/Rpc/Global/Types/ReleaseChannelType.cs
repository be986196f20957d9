/*
 * Release channels, serialized by member name as a data contract; Develop is the default.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Global.Types
{
    [DataContract(Namespace = "urn:Welneza.Rpc")]
    public enum ReleaseChannelType
    {
        [EnumMember]
        Develop,
        [EnumMember]
        Rc,
        [EnumMember]
        Release
    }
}
