/*
 * Task commands stored in a ushort; Reset is 1, so the value 0 names no command.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [EnumLocalization(Section = "TaskCommand")]
    public enum TaskCommand : ushort
    {
        [FieldLocalization(Key = "Reset")]
        Reset = 1
    }
}
