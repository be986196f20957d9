/*
 * Declares the configuration service as three WCF contracts. The first is a request contract for
 * modules, system settings, export, import and data deletion. The second is a one-way callback
 * contract for settings changes, and the third is a streams contract, tagged with a streaming
 * binding, for JSON and other streams. CallbackContract ties the request and callback contracts
 * together, so clients need a duplex channel. Export and import calls on both the request and
 * streams contracts carry a Guid session id, which links the steps of one run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.Deployment.Interface.Export;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Deployment.Interface.Types;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.Deployment.Interface
{
    [ServiceContract(Namespace = "urn:Welneza.Rpc.Configuration", CallbackContract = typeof(IWcfConfigurationEvents))]
    [DefaultBinding(typeof(LargeBinaryTcpBinding))]
    [StreamsInterface(typeof(IWcfConfigurationStreams))]
    public interface IWcfConfiguration : IWcfSubscriptions, IWcfServiceState
    {
        [OperationContract]
        Task<IList<string>> GetModulesAsync();

        [OperationContract]
        Task<SystemSettingsInfo> GetSystemSettingsAsync();

        [OperationContract]
        Task<bool> SaveSystemSettingsAsync(SystemSettingsInfo systemSettingsInfo);

        [OperationContract]
        Task<FileActionsExport> GetFileActionsExportAsync();

        [OperationContract]
        Task StartExportAsync(Guid sessionId);

        [OperationContract]
        Task ExecuteExportFileActionsAsync(Guid sessionId, FileActionsExport export);

        [OperationContract]
        Task CleanupExportAsync(Guid sessionId);

        [OperationContract]
        Task<ConfigurationInfo> StartImportAsync(Guid sessionId);

        [OperationContract]
        Task ExecuteFileImportActionsAsync(Guid sessionId, FileActionsExport import);

        [OperationContract]
        Task CleanupImportAsync(Guid sessionId);
        
        [OperationContract]
        Task DeleteProductionData(DeleteDataType dataType);
    }

    [ServiceContract]
    public interface IWcfConfigurationEvents
    {
        /// <summary>
        /// One-way, so the service does not wait for a reply from each client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SystemSettingsUpdated();
    }

    [ServiceContract(Namespace = "urn:Welneza.Rpc.Configuration")]
    [DefaultBinding(typeof(StreamingBinaryTcpBinding))]
    public interface IWcfConfigurationStreams
    {
        [OperationContract]
        Task SupplyJsonAsync(SessionNameAndStream snas);

        [OperationContract]
        Task<Stream> CompleteExportAsync(Guid sessionId);

        [OperationContract]
        Task UploadImportAsync(SessionNameAndStream snas);

        /// <summary>
        /// FaultContract lets this call return AllowNullStreamFault to the client as a typed fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Global.Wcf.AllowNullStreamFault))]
        Task<Stream> GetJsonAsync(Guid sessionId, string module);
    }
}
