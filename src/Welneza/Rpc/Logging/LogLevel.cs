/*
 * Inherited is 0, followed by Verbose at 1 up through Critical at 5.
 */
namespace Welneza.Rpc.Logging
{
    public enum LogLevel : int
    {
        Inherited = 0,
        Verbose,
        Information,
        Warning,
        Error,
        Critical
    }
}
