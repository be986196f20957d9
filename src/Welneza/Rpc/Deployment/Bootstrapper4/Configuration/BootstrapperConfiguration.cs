/*
 * Holds the default instance and the servers that are known.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Deployment.Bootstrapper4.Configuration
{
    /// <summary>
    /// What the bootstrapper remembers between starts.
    /// </summary>
    public class BootstrapperConfiguration
    {
        public DefaultInstance Default { get; set; }

        public List<Server> Servers { get; set; } = new List<Server>();

        public void AddServer(Server server)
        {
            // Contains uses Server.Equals, so a host that differs only in case, or port 0 against
            // port 8000, is not added a second time.
            if (!Servers.Contains(server))
            {
                Servers.Add(server);
            }
        }
    }
}
