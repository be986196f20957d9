namespace Welneza.Rpc.Wcf.Client
{
    /// <summary>
    /// Non-generic base of the WCF clients, so that one check finds them all (the IoC container
    /// keeps them as singletons).
    /// </summary>
    public abstract class NonGenericWcfClientBase
    {
    }
}
