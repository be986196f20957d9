/*
 * Ten system variants numbered 0 to 9. The first is explicitly 0 and the rest follow by position,
 * so inserting a member shifts every later value. Each localization key equals its member name.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "SystemType")]
    public enum SystemType
    {
        [FieldLocalization(Key = "Welneza")]
        Welneza = 0,
        [FieldLocalization(Key = "MelnoNex")]
        MelnoNex,
        [FieldLocalization(Key = "Environ")]
        Environ,
        [FieldLocalization(Key = "Melleto")]
        Melleto,
        [FieldLocalization(Key = "Selvetor")]
        Selvetor,
        [FieldLocalization(Key = "Evvivik")]
        Evvivik,
        [FieldLocalization(Key = "Telrozo")]
        Telrozo,
        [FieldLocalization(Key = "Zalsanex")]
        Zalsanex,
        [FieldLocalization(Key = "Evrivex")]
        Evrivex,
        [FieldLocalization(Key = "Obmeren")]
        Obmeren
    }
}
