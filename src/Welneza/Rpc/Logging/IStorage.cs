/*
 * Holds one settable Current LogContext.
 */
namespace Welneza.Rpc.Logging
{
    public interface IStorage
    {
        LogContext Current { get; set; }
    }
}
