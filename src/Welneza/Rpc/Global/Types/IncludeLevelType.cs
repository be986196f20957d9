/*
 * Byte-sized detail level; Basic is 0 and so the default.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "IncludeLevelType")]
    public enum IncludeLevelType : byte
    {
        [FieldLocalization(Key = "Basic")]
        Basic = 0,
        [FieldLocalization(Key = "Full")]
        Full = 1
    }
}
