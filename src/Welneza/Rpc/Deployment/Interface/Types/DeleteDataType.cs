/*
 * Kinds of data passed to DeleteProductionData, explicitly numbered 0 to 8, so Recipes is the
 * default.
 */
namespace Welneza.Rpc.Deployment.Interface.Types
{
    public enum DeleteDataType
    {
        Recipes = 0,
        Suppliers = 1,
        Production = 2,
        Alarming = 3,
        ErpLog = 4,
        NotificationLog = 5,
        Materials = 6,
        Users = 7,
        MaterialMutationsLog = 8
    }
}
