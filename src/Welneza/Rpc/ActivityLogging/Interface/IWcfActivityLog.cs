/*
 * WCF service contract for counting, paging and saving activity logs, export records and ERP
 * action logs, and for retrying one ERP action by id. It is marked with a DefaultBinding of
 * LargeBinaryTcpBinding and inherits the operations of IWcfServiceState.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Welneza.Rpc.ActivityLogging.Interface.Model;
using Welneza.Rpc.Wcf;
using Welneza.Rpc.Wcf.Bindings;

namespace Welneza.Rpc.ActivityLogging.Interface
{
  [ServiceContract(Namespace = "urn:Welneza.Rpc.ActivityLogging")]
  [DefaultBinding(typeof(LargeBinaryTcpBinding))]
  public interface IWcfActivityLog : IWcfServiceState
  {
    [OperationContract]
    Task<long> GetActivityLogCountAsync(DateTime startTimeUtc, DateTime endTimeUtc, string includeFilter, string excludeFilter);

    /// <summary>
    /// Takes the same time range and include and exclude filters as GetActivityLogCountAsync, so a
    /// count and its pages cover the same records.
    /// </summary>
    [OperationContract]
    Task<IList<ActivityLogInfo>> GetActivityLogsAsync(DateTime startTimeUtc, DateTime endTimeUtc, int pageCount, int pageNr, string includeFilter, string excludeFilter);

    [OperationContract]
    Task SaveLogsAsync(IList<ActivityLogInfo> activityLogs);

    [OperationContract]
    Task<IList<ExportRecordInfo>> GetExportRecordsAsync(DateTime beginDateTimeUtc, DateTime endDateTimeUtc);

    [OperationContract]
    Task SaveExportRecordsAsync(IList<ExportRecordInfo> exportRecords);

    [OperationContract]
    Task SaveErpActionLogsAsync(IList<ErpActionLogInfo> erpActionLogs);

    /// <summary>
    /// The ERP count and page calls take a single filter string, not the include and exclude pair
    /// used for activity logs.
    /// </summary>
    [OperationContract]
    Task<long> GetErpLogCountAsync(DateTime startTimeUtc, DateTime endTimeUtc, string filter);

    [OperationContract]
    Task<IList<ErpActionLogInfo>> GetErpLogsAsync(DateTime startTimeUtc, DateTime endTimeUtc, int pageCount, int pageNr, string filter);

    [OperationContract]
    Task<bool> RetryErpActionAsync(Guid erpActionId);

    [OperationContract]
    Task DeleteErpLog();
  }
}
