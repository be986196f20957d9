using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Evbelio.Protocol.Utility
{
    /// <summary>
    /// Throttles through several throttles at once, so the lowest rate wins.
    /// </summary>
    public static class CombinedThrottle
    {
        /// <summary>
        /// Null throttles are left out; a single one is returned as it is.
        /// </summary>
        public static IThrottle Create(params IThrottle[] throttles)
        {
            var present = throttles.Where(t => t != null).ToArray();
            return present.Length <= 1 ? present.FirstOrDefault() : new Combined(present);
        }

        private sealed class Combined : IThrottle
        {
            private readonly IThrottle[] _throttles;

            public Combined(IThrottle[] throttles)
            {
                _throttles = throttles;
            }

            public int? ThrottleBytesPerSec
            {
                get => _throttles.Select(t => t.ThrottleBytesPerSec).Where(r => r.HasValue).Min();
                set
                {
                    foreach (var throttle in _throttles)
                        throttle.ThrottleBytesPerSec = value;
                }
            }

            public Task ThrottleAsync(int bytes, CancellationToken cancellationToken)
            {
                return Task.WhenAll(_throttles.Select(t => t.ThrottleAsync(bytes, cancellationToken)));
            }
        }
    }
}
