/*
 * Exposes a read-only Token string, the same shape as ITokenProvider.
 */
namespace Welneza.Rpc.Wcf.Client
{
    public interface ITokenConsumer
    {
        string Token { get; }
    }
}
