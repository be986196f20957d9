/*
 * How an imported item is applied, as bits 1, 2 and 4. No member is 0, so the default value names
 * none.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "ImportStateType")]
    public enum ImportStateType : uint
    {
        [FieldLocalization(Key = "Added")]
        Added = 1,
        [FieldLocalization(Key = "Overrule")]
        Overrule = 2,
        [FieldLocalization(Key = "Link")]
        Link = 4
    }
}
