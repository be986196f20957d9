/*
 * Paces callers to a byte rate by keeping one point on a monotonic clock, _freeAt, by which all
 * bytes granted so far will have passed. Each ThrottleAsync call moves that point forward by its
 * own bytes and waits until it. The rate used is the lower of the set rate and the auto rate, and
 * a missing one counts as no limit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Evbelio.Protocol.Utility
{
    /// <summary>
    /// Keeps the bytes passed through it within a rate: each call waits until the bytes before it,
    /// and its own, fit. The rate is the one set, or the lower one the peer asks for.
    /// </summary>
    public class Throttle : IAutoThrottle
    {
        private readonly object _sync = new object();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private int? _throttleBytesPerSec;
        private int? _autoThrottleBytesPerSec;
        private TimeSpan _freeAt;

        public int? ThrottleBytesPerSec
        {
            get
            {
                lock (_sync)
                    return _autoThrottleBytesPerSec.HasValue && (!_throttleBytesPerSec.HasValue || _autoThrottleBytesPerSec < _throttleBytesPerSec)
                        ? _autoThrottleBytesPerSec
                        : _throttleBytesPerSec;
            }
            set
            {
                lock (_sync)
                    _throttleBytesPerSec = value;
            }
        }

        public void EnableAutoThrottle(int throttleBytesPerSec)
        {
            lock (_sync)
                _autoThrottleBytesPerSec = throttleBytesPerSec;
        }

        public void DisableAutoThrottle()
        {
            lock (_sync)
                _autoThrottleBytesPerSec = null;
        }

        public Task ThrottleAsync(int bytes, CancellationToken cancellationToken)
        {
            var rate = ThrottleBytesPerSec;
            // A missing, zero or negative rate lets the bytes through at once and leaves _freeAt
            // untouched.
            if (!rate.HasValue || rate.Value <= 0)
                return Task.CompletedTask;

            TimeSpan delay;
            lock (_sync)
            {
                var now = _clock.Elapsed;
                // Idle time earns no credit: a point in the past is first moved up to now.
                if (_freeAt < now)
                    _freeAt = now;
                // Example: at 1000 bytes/sec, 500 bytes add half a second, so a second 500-byte
                // call made right after the first waits about one second.
                _freeAt += TimeSpan.FromTicks(TimeSpan.TicksPerSecond * bytes / rate.Value);
                delay = _freeAt - now;
            }

            return delay > TimeSpan.Zero ? Task.Delay(delay, cancellationToken) : Task.CompletedTask;
        }
    }
}
