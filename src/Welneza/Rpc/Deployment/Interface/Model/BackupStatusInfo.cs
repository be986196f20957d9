/*
 * Carries a backup's state and the UTC time stamp that goes with it across the wire as a data
 * contract.
 */
using System;
using System.Runtime.Serialization;
using Welneza.Rpc.Deployment.Interface.Types;

namespace Welneza.Rpc.Deployment.Interface.Model
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    public class BackupStatusInfo
    {
        [DataMember]
        public BackupStateType State { get; set; }

        [DataMember]
        public DateTime TimestampUtc { get; set; }
    }
}
