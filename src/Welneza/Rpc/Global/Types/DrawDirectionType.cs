/*
 * Four drawing directions numbered 0 to 3 by position, with Left as the default; each localization
 * key matches its member name.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "DrawDirectionType")]
    public enum DrawDirectionType
    {
        [FieldLocalization(Key = "Left")]
        Left,
        [FieldLocalization(Key = "Right")]
        Right,
        [FieldLocalization(Key = "Top")]
        Top,
        [FieldLocalization(Key = "Bottom")]
        Bottom,
    }
}
