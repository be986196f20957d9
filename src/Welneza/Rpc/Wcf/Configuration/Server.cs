/*
 * Extends ServerBase with per-group addresses, an empty list by default.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Wcf.Configuration
{
    public class Server : ServerBase
    {
        public List<ServerGroup> Groups { get; set; } = new List<ServerGroup>();
    }
}
