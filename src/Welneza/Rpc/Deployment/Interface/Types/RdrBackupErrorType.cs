/*
 * Backup error codes stored in one byte and serialized as a data contract. Each member carries
 * EnumMember, which DataContractSerializer needs in order to send it. Unknown is 0, and the later
 * members take 1 to 3 by position.
 */
using System.Runtime.Serialization;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Deployment.Interface.Types
{
    [DataContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    [EnumLocalization(Section = "RdrBackupErrorType")]
    public enum RdrBackupErrorType : byte
    {
        [EnumMember]
        [FieldLocalization(Key = "Unknown")]
        Unknown = 0,
        [EnumMember]
        [FieldLocalization(Key = "RdrServiceUnavailable")]
        RdrServiceUnavailable,
        [EnumMember]
        [FieldLocalization(Key = "RdrUsbDriveNotDetected")]
        RdrUsbDriveNotDetected,
        [EnumMember]
        [FieldLocalization(Key = "RdrBackupFailed")]
        RdrBackupFailed
    }
}
