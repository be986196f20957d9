/*
 * Weekdays stored as bits in one byte, so several days combine with bitwise OR: Monday, Wednesday
 * and Friday give 2 + 8 + 32 = 42. All is the OR of the seven days, which is 127, leaving the top
 * bit unused. None is 0, which has no day bit set.
 */
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    [System.Flags]
    [EnumLocalization(Section = "DayFlags")]
    public enum DayFlags : byte
    {
        [FieldLocalization(Key = "None")]
        None = 0,
        [FieldLocalization(Key = "Sunday")]
        Sunday = 0b_0000_0001,
        [FieldLocalization(Key = "Monday")]
        Monday = 0b_0000_0010,
        [FieldLocalization(Key = "Tuesday")]
        Tuesday = 0b_0000_0100,
        [FieldLocalization(Key = "Wednesday")]
        Wednesday = 0b_0000_1000,
        [FieldLocalization(Key = "Thursday")]
        Thursday = 0b_0001_0000,
        [FieldLocalization(Key = "Friday")]
        Friday = 0b_0010_0000,
        [FieldLocalization(Key = "Saturday")]
        Saturday = 0b_0100_0000,
        [FieldLocalization(Key = "All")]
        All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
    }
}
