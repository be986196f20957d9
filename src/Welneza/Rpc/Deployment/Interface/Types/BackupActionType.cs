/*
 * Lists the kinds of backup step, each with a localization key equal to its member name. Unknown
 * is last, so its value is 6 and a default value of 0 reads as SqlSync.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Deployment.Interface.Types
{
    [EnumLocalization(Section = "BackupActionType")]
    public enum BackupActionType
    {
        [FieldLocalization("SqlSync")]
        SqlSync,
        [FieldLocalization("LocalFileSync")]
        LocalFileSync,
        [FieldLocalization("ExternalFileSync")]
        ExternalFileSync,
        [FieldLocalization("CloudSync")]
        CloudSync,
        [FieldLocalization("DiskSpaceCheck")]
        DiskSpaceCheck,
        [FieldLocalization("MongoSync")]
        MongoSync,
        [FieldLocalization("Unknown")]
        Unknown
    }
}
