/*
 * Change state of a model item, stored as uint. Unchanged is 0 and so the default, and the others
 * are the single bits 1, 2 and 4.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "EntityStateType")]
    public enum EntityStateType : uint
    {
        [FieldLocalization(Key = "Unchanged")]
        Unchanged = 0,
        [FieldLocalization(Key = "Added")]
        Added = 1,
        [FieldLocalization(Key = "Modified")]
        Modified = 2,
        [FieldLocalization(Key = "Deleted")]
        Deleted = 4
    }
}
