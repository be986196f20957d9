using System;
using System.Collections.Generic;
using Welneza.Rpc.Wcf.Configuration;

namespace Welneza.Rpc.Global.Configuration
{
    public static class DefaultAgents
    {
        public static IList<Agent> Get()
        {
            var agents = new List<Agent>
                             {
                                 new Agent { Id = "WcfAgentMonitor", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfConfiguration", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfAlarm", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfDataConnector", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfDataConnectorConfiguration", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfDeployment", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfLauncher", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfHmi", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfNotification", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfProcessView", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfReporting", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfScheduling", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfSystemConfiguration", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfUsers", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfAuthorization", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfActivityLog", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfSystemLogging", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                                 new Agent { Id = "WcfEquipmentDiagnostics", Server = null, ReconnectInterval = TimeSpan.FromSeconds(5) },
                             };

            return agents;
        }
    }
}
