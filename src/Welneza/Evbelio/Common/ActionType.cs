/*
 * Byte-sized change kinds numbered from 1, so 0 matches no member.
 */
namespace Welneza.Evbelio.Common
{
  public enum ActionType : byte
  {
    Added = 1,

    Modified = 2,

    Deleted = 3
  }
}
