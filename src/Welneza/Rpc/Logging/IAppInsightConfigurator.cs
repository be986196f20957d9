/*
 * Declares a single parameterless Configure call with no result.
 */
namespace Welneza.Rpc.Logging
{
    public interface IAppInsightConfigurator
    {
        void Configure();
    }
}
