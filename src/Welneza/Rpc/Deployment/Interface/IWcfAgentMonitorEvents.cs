/*
 * Callback contract whose one call is one-way, so the service does not wait for a reply.
 */
using System.ServiceModel;

namespace Welneza.Rpc.Deployment.Interface
{

[ServiceContract]
public interface IWcfAgentMonitorEvents
{
  [OperationContract(IsOneWay=true)]
  void AgentStatusUpdated(AgentStateInfo agentState);
}

}
