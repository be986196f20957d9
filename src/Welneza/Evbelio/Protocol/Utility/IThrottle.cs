using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Evbelio.Protocol.Utility
{
  /// <summary>
  /// A null ThrottleBytesPerSec means no limit is set.
  /// </summary>
  public interface IThrottle
  {
    /// <summary>
    /// Gets the current throttle bytes per second.
    /// </summary>
    int? ThrottleBytesPerSec { get; set; }
    
    /// <summary>
    /// Waits as long as the rate requires before the given byte count may be sent.
    /// </summary>
    Task ThrottleAsync(int bytes, CancellationToken cancellationToken);
  }
}
