/*
 * Package kind: Application (0) or Firmware (1).
 */
namespace Welneza.Evbelio.Common
{
  public enum PackageDefinitionType
  {
    Application,
    Firmware
  }
}
