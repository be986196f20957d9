/*
 * Four rating states, Created to Finalized, numbered 0 to 3.
 */
namespace Welneza.Evbelio.Common
{
  public enum MaturityRatingStatus
  {
    Created,
    Released,
    Ready,
    Finalized
  }
}
