/*
 * Holds the fixed host names of the RPC services and maps each RpcServices value to one of them.
 * The sixteen names are compile-time constants, so code that refers to them gets the text built
 * in. GetWindowsServiceName chooses among them with a switch rather than deriving them from the
 * enum.
 */
using System;

namespace Welneza.Rpc.Global.RpcServices
{
    public static class RpcServiceNames
    {
        /// <summary>
        /// Every name here starts with Rpc and ends with Service; changing one changes what is
        /// looked up for its enum value.
        /// </summary>
        public const string RpcAlarmWindowsServiceName = "RpcAlarmService";

        public const string RpcBatchingWindowsServiceName = "RpcBatchingService";

        public const string RpcCattlefeedWindowsServiceName = "RpcCattlefeedService";

        public const string RpcDataConnectorWindowsServiceName = "RpcDataConnectorService";

        public const string RpcDeploymentWindowsServiceName = "RpcDeploymentService";

        public const string RpcHmiWindowsServiceName = "RpcHmiService";

        public const string RpcMongoDbWindowsServiceName = "RpcMongoDbService";

        public const string RpcNavigationWindowsServiceName = "RpcNavigationService";

        public const string RpcProcessViewWindowsServiceName = "RpcProcessViewService";

        public const string RpcExecutionManagementServiceName = "RpcExecutionManagementService";

        public const string RpcReportingWindowsServiceName = "RpcReportingService";

        public const string RpcSchedulingWindowsServiceName = "RpcSchedulingService";

        public const string RpcSystemConfigurationWindowsServiceName = "RpcSystemConfigurationService";

        public const string RpcTrendingWindowsServiceName = "RpcTrendingService";

        public const string RpcUserWindowsServiceName = "RpcUserService";

        public const string RpcWarehousingServiceName = "RpcWarehousingService";

        /// <summary>
        /// Maps enum values one to one onto the constants. The text cannot be derived from the enum
        /// name, since AlarmingService maps to "RpcAlarmService", not "RpcAlarmingService".
        /// </summary>
        public static string GetWindowsServiceName(RpcServices rpcService)
        {
            switch (rpcService)
            {
                case RpcServices.AlarmingService:
                    return RpcAlarmWindowsServiceName;

                case RpcServices.BatchingService:
                    return RpcBatchingWindowsServiceName;

                case RpcServices.CattlefeedService:
                    return RpcCattlefeedWindowsServiceName;

                case RpcServices.DataConnectorService:
                    return RpcDataConnectorWindowsServiceName;

                case RpcServices.DeploymentService:
                    return RpcDeploymentWindowsServiceName;

                case RpcServices.HmiService:
                    return RpcHmiWindowsServiceName;

                case RpcServices.MongoDbService:
                    return RpcMongoDbWindowsServiceName;

                case RpcServices.NavigationService:
                    return RpcNavigationWindowsServiceName;

                case RpcServices.ProcessViewService:
                    return RpcProcessViewWindowsServiceName;

                case RpcServices.ExecutionManagementService:
                    return RpcExecutionManagementServiceName;

                case RpcServices.ReportingService:
                    return RpcReportingWindowsServiceName;

                case RpcServices.SchedulingService:
                    return RpcSchedulingWindowsServiceName;

                case RpcServices.SystemConfigurationService:
                    return RpcSystemConfigurationWindowsServiceName;

                case RpcServices.TrendingService:
                    return RpcTrendingWindowsServiceName;

                case RpcServices.UserService:
                    return RpcUserWindowsServiceName;

                case RpcServices.WarehousingService:
                    return RpcWarehousingServiceName;

                // Any value without a case, such as an integer cast to RpcServices, throws
                // ArgumentOutOfRangeException. A new enum member therefore needs its own case here
                // and a constant above.
                default:
                    throw new ArgumentOutOfRangeException(nameof(rpcService), rpcService, null);
            }
        }
    }
}
