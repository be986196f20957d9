/*
 * Serialized by member name as a data contract, so renaming a member changes what is sent.
 */
using System.Runtime.Serialization;

namespace Welneza.Rpc.Global.Types
{
    [DataContract(Namespace = "urn:Welneza.Rpc")]
    public enum MessageSeverityLevelType
    {
        [EnumMember]
        Info,
        [EnumMember]
        Warning,
        [EnumMember]
        Error,
        [EnumMember]
        Ok
    }
}
