using System.ServiceModel;

namespace Welneza.Rpc.Deployment.Bootstrapper4
{
    /// <summary>
    /// Immutable description of one installation offered by a deployment agent. InstanceSha is both
    /// the local directory name and the key used to drop duplicates across agents.
    /// </summary>
    public class Instance
    {
        public Instance(EndpointAddress deploymentAgentEndpointAddress, string serverId, string description, string instanceSha, string instanceDescription, bool isActual, bool isDownloaded)
        {
            DeploymentAgentEndpointAddress = deploymentAgentEndpointAddress;
            ServerId = serverId;
            Description = description;
            InstanceSha = instanceSha;
            InstanceDescription = instanceDescription;
            IsActual = isActual;
            IsDownloaded = isDownloaded;
        }

        public EndpointAddress DeploymentAgentEndpointAddress { get; }

        public string ServerId { get; }

        public string Description { get; }

        public string InstanceSha { get; }

        public string InstanceDescription { get; }

        public bool IsActual { get; }

        public bool IsDownloaded { get; }
    }
}
