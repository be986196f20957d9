/*
 * Carries one activity log entry as a data contract: the user, the UTC time, the section, the
 * object's id and name, the action, the property and the entry's variables as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Welneza.Rpc.ActivityLogging.Interface.Model
{
    /// <summary>
    /// Wire form of Welneza.Rpc.Global.Model.ActivityLog.
    /// </summary>
    [DataContract(Namespace = "urn:Welneza.Rpc.ActivityLogging")]
    public class ActivityLogInfo
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public DateTime TimestampUtc { get; set; }

        [DataMember]
        public string Section { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public string ObjectName { get; set; }

        [DataMember]
        public string Action { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public string[] Variables { get; set; }
    }
}
