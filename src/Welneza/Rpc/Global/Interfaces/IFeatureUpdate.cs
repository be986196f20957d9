/*
 * Lets a caller read and set whether a feature is enabled.
 */
namespace Welneza.Rpc.Global.Interfaces
{
    public interface IFeatureUpdate
    {
        bool IsFeatureEnabled { get; set; }
    }
}
