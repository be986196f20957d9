/*
 * Byte module code: Evbelio is 0, Ecm is 1.
 */
namespace Welneza.Evbelio.Common
{
  public enum ModuleCode : byte
  {
    Evbelio = 0,

    Ecm = 1
  }
}
