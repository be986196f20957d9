/*
 * Throttle whose automatic limiting can be switched on at a bytes-per-second rate, or switched
 * off.
 */
namespace Welneza.Evbelio.Protocol.Utility
{
  public interface IAutoThrottle : IThrottle
  {
    void EnableAutoThrottle(int throttleBytesPerSec);

    void DisableAutoThrottle();
  }
}
