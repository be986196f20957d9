using System;

namespace Welneza.Evbelio.Protocol.Utility
{
  //----------------------------------------------------------------------------
  /// <summary>
  /// Implemented by the code that can provide the hardware Id.
  /// </summary>
  //----------------------------------------------------------------------------
  public interface IHardwareIdProvider
  {
    //--------------------------------------------------------------------------
    /// <summary>
    /// Hardware id.
    /// </summary>
    //--------------------------------------------------------------------------
    Guid HardwareId { get; }
  }
}
