/*
 * Combinable byte flags for company roles; Subdealer takes the bit value 16.
 */
using System;

namespace Welneza.Evbelio.Common
{
  [Flags]
  public enum CompanyFlags : byte
  {
    Supplier = 1,

    Dealer = 2,

    Customer = 4,

    Subdealer = 16
  }
}
