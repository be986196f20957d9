/*
 * Period codes: Week 10, Month 20, and multi-month terms at 21–22 and 30–31.
 */
namespace Welneza.Evbelio.Common
{
  public enum SubscriptionPeriodType
  {
    Week = 10,
    Month = 20,
    Month3 = 21,
    Month6 = 22,
    Month12 = 30,
    Month18 = 31
  }
}
