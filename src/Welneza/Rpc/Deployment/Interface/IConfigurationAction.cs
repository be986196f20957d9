/*
 * Contract to export configuration to a destination and import it from a source.
 */
namespace Welneza.Rpc.Deployment.Interface
{
  public interface IConfigurationAction
  {
    void PerformExportAction(string destination);
    void PerformImportAction(string source);
  }
}
