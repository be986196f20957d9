/*
 * Grades backup messages, with values 0 to 4 by position. Info is therefore the default, and
 * reordering the members changes their numbers.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Deployment.Interface.Types
{
    [EnumLocalization(Section = "BackupMessageType")]
    public enum BackupMessageType
    {
        [FieldLocalization("Info")]
        Info,
        [FieldLocalization("Warning")]
        Warning,
        [FieldLocalization("Error")]
        Error,
        [FieldLocalization("Error")]
        Success,
        [FieldLocalization("Error")]
        Unknown
    }
}
