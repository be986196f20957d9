/*
 * Contract for fetching host device information asynchronously, cancellable through the given
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using Welneza.Evbelio.Protocol.CommandCommon;

namespace Welneza.Evbelio.Protocol.Utility
{
  public interface IHostDeviceInfoProvider
  {
    Task<HostDeviceInfo> GetHostDeviceInfoAsync(CancellationToken cancellationToken);
  }
}
