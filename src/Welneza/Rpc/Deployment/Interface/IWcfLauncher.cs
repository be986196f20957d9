/*
 * Declares the launcher service as two contracts. The request contract covers readiness, server
 * information and the list of instances. The streams contract, tagged with a streaming binding,
 * returns one instance as a Stream chosen by a string id. Neither contract has a callback contract
 * or IWcfSubscriptions, so clients can only poll this service.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.Deployment.Interface
{
    [ServiceContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    [DefaultBinding(typeof(LargeBinaryTcpBinding))]
    [StreamsInterface(typeof(IWcfLauncherStreams))]
    public interface IWcfLauncher : IWcfServiceState
    {
        [OperationContract]
        Task<string> ServiceReadyAsync();

        [OperationContract]
        Task<ServerInfo> GetServerInfoAsync();

        [OperationContract]
        Task<IList<InstanceInfo>> GetInstancesAsync();
    }

    [ServiceContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    [DefaultBinding(typeof(StreamingBinaryTcpBinding))]
    public interface IWcfLauncherStreams : IWcfServiceState
    {
        [OperationContract]
        Task<Stream> DownloadInstanceAsync(string id);
    }
}
