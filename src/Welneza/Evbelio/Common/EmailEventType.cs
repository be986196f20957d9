/*
 * Byte generating levels (Supplier 3, Dealer 2) with Description texts, and two mail group kinds.
 */
using System.ComponentModel;

namespace Welneza.Evbelio.Common
{
  public enum GeneratingLevel : byte
  {
    [Description("Supplier")]
    Supplier = 3,
    [Description("Dealer")]
    Dealer = 2,
  }

  public enum GroupCompanyType : byte
  {
    AlarmMail,
    FileShareMail,
  }
}
