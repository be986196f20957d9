/*
 * Combinable byte permission bits; for example, Read|Edit equals 0x05.
 */
using System;

namespace Welneza.Evbelio.Common
{
  [Flags]
  public enum Permission : byte
  {
    Read   = 0x01,

    Create = 0x02,

    Edit   = 0x04,

    Delete = 0x08,

    Action = 0x10
  }
}
