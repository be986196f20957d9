/*
 * Hardware feature bits: None is 0 and Gps is bit 0x01.
 */
using System;

namespace Welneza.Evbelio.Common
{
  [Flags]
  public enum HardwareFeatureFlags
  {
    None = 0,

    Gps = 0x01,
  }
}
