/*
 * Kinds of inducement, from New to ExtendedManually, numbered 0 to 5.
 */
namespace Welneza.Evbelio.Common
{
  public enum InducementType
  {
    New,
    Extended,
    Upgrade,
    Downgrade,
    SameLevelSwitch,
    ExtendedManually
  }
}
