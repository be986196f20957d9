/*
 * Holds an agent's id, the server it uses and its reconnect interval.
 */
using System;

namespace Welneza.Rpc.Wcf.Configuration
{
    public class Agent
    {
        public string Id { get; set; }

        public Server Server { get; set; }

        public TimeSpan ReconnectInterval { get; set; }
    }
}
