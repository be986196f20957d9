/*
 * WCF service contract with two async operations, SubscribeAsync and UnsubscribeAsync, that take
 * no arguments and return no value.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Welneza.Rpc.Wcf
{
    [ServiceContract(Namespace = "urn:Welneza.Rpc")]
    public interface IWcfSubscriptions
    {
        [OperationContract]
        Task SubscribeAsync();
        [OperationContract]
        Task UnsubscribeAsync();
    }
}
