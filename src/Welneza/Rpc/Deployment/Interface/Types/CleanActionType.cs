/*
 * Three cleanup scopes numbered 1 to 3; the value 0 names no member.
 */
namespace Welneza.Rpc.Deployment.Interface.Types
{
    public enum CleanActionType
    {
        Production = 1,
        ProductionAndRecipes = 2,
        ProductionAndRecipesAndBase = 3
    }
}
