/*
 * Byte subscription states, Created to Untouched, numbered 0 to 4.
 */
namespace Welneza.Evbelio.Common
{
  public enum SubscriptionStatusType : byte
  {
    Created,
    Finished,
    Cancelled,
    RequiredUserAction,
    Untouched,
  }
}
