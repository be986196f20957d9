/*
 * Extension that turns a DateTime's day of the week into the matching single DayFlags member, with
 * one case for each of the seven days.
 */
using System;

namespace Welneza.Rpc.Global.Types
{
    public static class DaysHelper
    {
        public static DayFlags GetDaysEnum(this DateTime source)
        {
            switch (source.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return DayFlags.Sunday;

                case DayOfWeek.Monday:
                    return DayFlags.Monday;

                case DayOfWeek.Tuesday:
                    return DayFlags.Tuesday;

                case DayOfWeek.Wednesday:
                    return DayFlags.Wednesday;

                case DayOfWeek.Thursday:
                    return DayFlags.Thursday;

                case DayOfWeek.Friday:
                    return DayFlags.Friday;

                case DayOfWeek.Saturday:
                    return DayFlags.Saturday;
            }

            // DateTime.DayOfWeek always gives one of the seven named days, so this is not reached;
            // C# still needs a return after a switch without a default.
            return DayFlags.Sunday;
        }
    }
}
