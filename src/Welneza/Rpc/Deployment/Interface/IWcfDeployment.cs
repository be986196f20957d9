/*
 * Declares the deployment service as a request contract, a one-way callback contract and a streams
 * contract. Through the request contract, clients read system environments and versions, download
 * and install a version, fetch language files, reboot RPC services and run backups. The service
 * pushes download, backup, translation and HMI events back over the callback contract, which is
 * why CallbackContract names it and a duplex channel is needed. Bulk transfers of translation zips
 * and .bak files go through the streams contract, which its DefaultBinding attribute ties to a
 * separate streaming binding.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Deployment.Interface.Types;
using Welneza.Rpc.Global.RpcServices;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.Deployment.Interface
{
    [ServiceContract(Namespace = "urn:Welneza.Rpc.Deployment", CallbackContract = typeof(IWcfDeploymentEvents))]
    [DefaultBinding(typeof(LargeBinaryTcpBinding))]
    [StreamsInterface(typeof(IWcfDeploymentStreams))]
    public interface IWcfDeployment : IWcfSubscriptions, IWcfServiceState
    {
        [OperationContract]
        Task ReconfigureAsync();

        [OperationContract]
        Task<SystemEnvironmentType> GetCurrentSystemEnvironmentAsync();

        [OperationContract]
        Task<IList<SystemEnvironmentType>> GetAvailableSystemEnvironmentsAsync();

        /// <summary>
        /// Takes one environment at a time, so the version list is asked for per environment.
        /// Versions are plain strings here, just as the download, change-log and install calls take
        /// them.
        /// </summary>
        [OperationContract]
        Task<IList<string>> GetAvailableVersionsAsync(SystemEnvironmentType systemEnvironmentType);

        [OperationContract]
        Task<bool> CheckIfDownloadingAsync();

        [OperationContract]
        Task<string> GetLastDownloadedVersionAsync();

        [OperationContract]
        Task<Stream> DownloadChangeLogAsync(string version, SystemEnvironmentType systemEnvironmentType);

        [OperationContract]
        Task<bool> CanInstallAsync(string version);

        /// <summary>
        /// Starts Download for specified version and system environment type
        /// </summary>
        /// <param name="version">Version of the release</param>
        /// <param name="systemEnvironmentType">System environment type to install</param>
        [OperationContract]
        Task DownloadVersionAsync(string version, SystemEnvironmentType systemEnvironmentType);

        /// <summary>
        /// Starts Installation process for specified version and system environment type
        /// </summary>
        /// <param name="version">Version of the release</param>
        /// <param name="systemEnvironmentType">System environment type to install</param>
        [OperationContract]
        Task InstallVersionAsync(string version, SystemEnvironmentType systemEnvironmentType);

        [OperationContract]
        Task UpdateHmiAsync();
        
        [OperationContract]
        Task<IList<LanguageFile>> GetLanguageFilesAsync();

        [OperationContract]
        Task<Stream> DownloadLanguageFileAsync(string name);

        /// <summary>
        /// Restarts only the service named by the RpcServices value, while RebootRpcServicesAsync
        /// below takes no argument.
        /// </summary>
        [OperationContract]
        Task RebootRpcServiceAsync(RpcServices rpcService);

        [OperationContract]
        Task RebootRpcServicesAsync();

        [OperationContract]
        Task UploadTranslationsAsync(Stream fileStream);

        /// <summary>
        /// Backup status is exposed two ways: by polling GetBackupStatusAsync and through the
        /// BackupStatusUpdated callback. Both carry the same BackupStatusInfo type, so a client can
        /// use either or both.
        /// </summary>
        [OperationContract]
        Task BackupAsync(System.DateTime dateTime);

        [OperationContract]
        Task<BackupStatusInfo> GetBackupStatusAsync();
    }

    [ServiceContract]
    public interface IWcfDeploymentEvents
    {
        /// <summary>
        /// Every callback here is one-way, so the service does not wait for clients to answer it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HmiUpdated();

        [OperationContract(IsOneWay = true)]
        void TranslationsUpdated();

        [OperationContract(IsOneWay = true)]
        void DownloadStarted(string version);

        [OperationContract(IsOneWay = true)]
        void DownloadFinished(string version);

        [OperationContract(IsOneWay = true)]
        void BackupStatusUpdated(BackupStatusInfo backupStatusInfo);
    }

    /// <summary>
    /// Unlike the configuration streams contract, this one also extends IWcfServiceState.
    /// </summary>
    [ServiceContract(Namespace = "urn:Welneza.Rpc.Deployment")]
    [DefaultBinding(typeof(StreamingBinaryTcpBinding))]
    public interface IWcfDeploymentStreams : IWcfServiceState
    {
        [OperationContract]
        Task<Stream> DownloadTranslationsZipAsync();

        [OperationContract]
        Task ImportBakFileAsync(FileStreamImExportInfo stream);

        [OperationContract]
        Task<Stream> BackupBakFileAsync();
    }
}
