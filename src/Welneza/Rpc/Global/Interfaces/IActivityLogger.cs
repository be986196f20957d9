/*
 * Declares activity-logging operations: saving activity logs, recording changes to model items and
 * named actions, and counting and paging activity and ERP logs over a time range with string
 * filters. It also covers reading and saving export records and retrying an ERP action by id. Both
 * LogChanges overloads are synchronous. Each takes an optional callback that receives a dictionary
 * mapping every changed item to its ChangeDescription and returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welneza.Rpc.ActivityLogging.Interface.Model;
using Welneza.Rpc.Global.Model;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IActivityLogger
    {
        Task SaveLogsAsync(IList<ActivityLog> activityLogs);

        void LogChanges<TModel>(IList<TModel> modifiedItems, IDictionary<Guid, TModel> originalItems = null, IList<TModel> removedItems = null, Func<IDictionary<TModel, ChangeDescription>, Task> completeActivityLogAsync = null) where TModel : ModelItem<TModel>;

        void LogChanges<TModel>(TModel modifiedItem, TModel originalItem, Func<IDictionary<TModel, ChangeDescription>, Task> completeActivityLogAsync = null) where TModel : ModelItem<TModel>;

        void LogAction(string section, string objectName, string action, params string[] parameters);

        Task<long> GetActivityLogCountAsync(DateTime startTimeUtc, DateTime endTimeUtc, string includeFilter, string excludeFilter);

        Task<IList<ActivityLog>> GetActivityLogsAsync(DateTime startTimeUtc, DateTime endTimeUtc, int pageCount, int pageNr, string includeFilter, string excludeFilter);

        Task<IList<ExportRecordInfo>> GetExportRecordsAsync(DateTime beginDateTimeUtc, DateTime endDateTimeUtc);

        Task SaveExportRecordsAsync(IList<ExportRecordInfo> exportRecords);

        Task SaveErpActionLogsAsync(IList<ErpActionLogInfo> erpActionLogs);

        Task<long> GetErpLogCountAsync(DateTime startTimeUtc, DateTime endTimeUtc, string filter);

        Task<IList<ErpActionLogInfo>> GetErpLogsAsync(DateTime startTimeUtc, DateTime endTimeUtc, int pageCount, int pageNr, string filter);

        Task<Boolean> RetryErpActionAsync(Guid erpActionId);
    }
}
