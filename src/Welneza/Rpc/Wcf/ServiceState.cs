/*
 * Serializable data contract carrying a version string and a UTC start time.
 */
using System;
using System.Runtime.Serialization;

namespace Welneza.Rpc.Wcf;

[DataContract(Namespace = "urn:Welneza.Rpc")]
public class ServiceState
{
    [DataMember]
    public string Version { get; set; }

    [DataMember]
    public DateTime StartedUtc { get; set; }
}
