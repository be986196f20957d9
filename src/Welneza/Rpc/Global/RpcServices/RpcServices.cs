/*
 * Names the RPC services, 16 members numbered 0 to 15 by position. RebootRpcServiceAsync takes one
 * of them, so inserting a member renumbers every member after it.
 */
namespace Welneza.Rpc.Global.RpcServices
{
    public enum RpcServices
    {
        AlarmingService,
        BatchingService,
        CattlefeedService,
        DataConnectorService,
        DeploymentService,
        HmiService,
        MongoDbService,
        NavigationService,
        ProcessViewService,
        ReportingService,
        SchedulingService,
        SystemConfigurationService,
        TrendingService,
        UserService,
        WarehousingService,
        ExecutionManagementService
    }
}
