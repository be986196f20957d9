/*
 * Provides mutual exclusion for both async and blocking code, built on a semaphore with a single
 * slot. Each successful Lock or LockAsync call returns a handle, and disposing that handle
 * releases the slot, so callers wrap the handle in a using block. Disposing the lock itself
 * disposes the semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Common.Utility;

namespace Welneza.Evbelio.Common.Net45 {
    public class AsyncLock : DisposableBase {

        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

        /// <summary>
        /// True while some handle is held, because the one slot is taken; the value can change
        /// right after it is read.
        /// </summary>
        public bool IsLocked => _semaphoreSlim.CurrentCount == 0;

        public Task<IDisposable> LockAsync()
            => LockAsync(CancellationToken.None);

        public async Task<IDisposable> LockAsync(CancellationToken cancellationToken)
        {
            await _semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);

            return AllocateLock();
        }

        public Task<IDisposable> LockAsync(TimeSpan timeSpan, bool throwTimeoutException = true)
            => LockAsync(timeSpan, CancellationToken.None, throwTimeoutException);

        public async Task<IDisposable> LockAsync(TimeSpan timeSpan, CancellationToken cancellationToken, bool throwTimeoutException = true)
        {

            // Returns false instead of throwing when the interval runs out; cancellation still
            // throws.
            var lockAcquired = await _semaphoreSlim.WaitAsync(timeSpan, cancellationToken).ConfigureAwait(false);

            if (!lockAcquired)
            {
                if (throwTimeoutException)
                {
                    throw new TimeoutException($"Unable to acquire the lock (interval {timeSpan}).");
                }

                // Callers that turn off the exception must check for null; a using block over null
                // simply skips disposal.
                return null;
            }

            return AllocateLock();
        }

        public IDisposable Lock(TimeSpan timeSpan)
        {
            if (!_semaphoreSlim.Wait(timeSpan))
            {
                throw new TimeoutException($"Unable to acquire the lock (interval {timeSpan}).");
            }

            return AllocateLock();
        }

        public IDisposable Lock()
        {
            _semaphoreSlim.Wait();

            return AllocateLock();
        }

        private void Release()
        {
            _semaphoreSlim.Release();
        }

        private IDisposable AllocateLock()
        {
            return new AsyncLockHandle(this);
        }

        protected override void Dispose(bool disposing) {

            if (disposing) {

                _semaphoreSlim.Dispose();

            }

        }

        /// <summary>
        /// Handle given to callers. Its Dispose override releases the owning lock's slot whether or
        /// not disposing is true.
        /// </summary>
        private class AsyncLockHandle : DisposableBase {

            private readonly AsyncLock _asyncLock;

            public AsyncLockHandle(AsyncLock asyncLock) {

                _asyncLock = asyncLock;

            }

            protected override void Dispose(bool disposing) {

                _asyncLock.Release();

            }

        }

    }
}
