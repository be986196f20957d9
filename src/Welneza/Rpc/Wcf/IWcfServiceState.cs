/*
 * WCF service contract with one async operation that returns a ServiceState. DefaultBinding names
 * LargeBinaryTcpBinding for the contract, and ExcludeLogging marks the operation.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.Wcf
{
    [ServiceContract(Namespace = "urn:Welneza.Rpc")]
    [DefaultBinding(typeof(LargeBinaryTcpBinding))]
    public interface IWcfServiceState
    {
        [OperationContract]
        [ExcludeLogging]
        Task<ServiceState> GetServiceStateAsync();
    }
}
