/*
 * States of a backup run, numbered 0 to 6 by position. Unknown is 0 and so the default, and each
 * localization key equals its member name.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Deployment.Interface.Types
{
    [EnumLocalization(Section = "BackupStateType")]
    public enum BackupStateType
    {
        [FieldLocalization("Unknown")] Unknown,
        [FieldLocalization("NoInfoInMemory")] NoInfoInMemory,
        [FieldLocalization("Ready")] Ready,
        [FieldLocalization("Running")] Running,
        [FieldLocalization("Success")] Success,
        [FieldLocalization("Warning")] Warning,
        [FieldLocalization("Error")] Error
    }
}
