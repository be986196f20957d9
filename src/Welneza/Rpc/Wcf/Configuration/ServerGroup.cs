namespace Welneza.Rpc.Wcf.Configuration
{
    /// <summary>
    /// A server's address for one deployment group (WcfHelper.ServerGroup).
    /// </summary>
    public class ServerGroup : ServerBase
    {
    }
}
