/*
 * Selects which regex check applies to a value, as reported by IRegexValidatable. None, which is
 * 0, is the default, and each localization key equals its member name.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "RegexValidationType")]
    public enum RegexValidationType
    {
        [FieldLocalization(Key = "None")]
        None = 0,
        [FieldLocalization(Key = "IpPort")]
        IpPort = 1,
        [FieldLocalization(Key = "Numeric")]
        Numeric = 2,
        [FieldLocalization(Key = "KeyIsValueCommaSeparated")]
        KeyIsValueCommaSeparated = 3,
        [FieldLocalization(Key = "IpOnly")]
        IpOnly = 4
    }
}
