/*
 * Duplex WCF contract: callers request an array of agent states, and the service can push updates
 * back through the IWcfAgentMonitorEvents callback contract.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.Deployment.Interface
{

[ServiceContract(Namespace = "urn:Welneza.Rpc.AgentMonitor", CallbackContract = typeof(IWcfAgentMonitorEvents))]
[DefaultBinding(typeof(LargeBinaryTcpBinding))]
public interface IWcfAgentMonitor : IWcfSubscriptions, IWcfServiceState
{
  [OperationContract]
  Task<AgentStateInfo[]> GetAgentOverviewAsync();
}

}
