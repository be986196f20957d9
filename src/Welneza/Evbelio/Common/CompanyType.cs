/*
 * Byte company kinds: Supplier 0, Dealer 1, Customer 2, Subdealer 4.
 */
namespace Welneza.Evbelio.Common
{
  public enum CompanyType : byte
  {
    Supplier,
    Dealer,
    Customer,
    Subdealer = 4
  }
}
