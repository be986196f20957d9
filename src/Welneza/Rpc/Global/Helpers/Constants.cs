/*
 * Shared date-time format: 24-hour clock to whole seconds, with no time zone.
 */
namespace Welneza.Rpc.Global.Helpers
{
    public static class Constants
    {
        public const string WelnezaDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
