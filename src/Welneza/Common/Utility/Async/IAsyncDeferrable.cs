/*
 * Contract for counting locks up and down and releasing deferred work asynchronously.
 */
using System.Threading.Tasks;

namespace Welneza.Common.Utility.Async
{
  public interface IAsyncDeferrable
  {
    void IncrementLock();

    int DecrementLock();

    Task ReleaseDeferredAsync();
  }
}
