/*
 * Exposes a read-only Token string, the same shape as ITokenConsumer.
 */
namespace Welneza.Rpc.Wcf.Client
{
    public interface ITokenProvider
    {
        string Token { get; }
    }
}
