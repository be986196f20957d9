/*
 * Three per-company settings: Disabled, Optional or Mandatory, numbered 0 to 2.
 */
namespace Welneza.Evbelio.Common
{
  public enum CompanyMfa
  {
    Disabled,
    Optional,
    Mandatory
  }
}
