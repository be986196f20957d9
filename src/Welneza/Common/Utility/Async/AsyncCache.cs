/*
 * Caches one reference-type value that an async factory produces, with every read, write and reset
 * going through a single ReaderWriterLockSlim. EnsureCacheInitializedAsync starts the factory when
 * nothing is cached, and any caller arriving while that run is in flight gets the same shared task
 * instead of starting another run. When the factory finishes, SetResult stores the value (or
 * clears it on error) and hands back the shared task's source under the write lock, then completes
 * that task after releasing the lock. The UseCache methods run caller code against the current
 * value under a read or write lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Common.Utility.Async
{
    public class AsyncCache<T> : DisposableBase
        where T:class
    {
        private readonly ReaderWriterLockSlim _rwLockSlim = new ReaderWriterLockSlim();
        private readonly Func<Task<T>> _initializationFunc;

        /// <summary>
        /// Set only while a factory run is in flight; SetResult clears it so a later call can start
        /// a new run.
        /// </summary>
        private TaskCompletionSource<bool> _activeTaskCompletionSource;
        private T _data;

        public AsyncCache(Func<Task<T>> initializationFunc) {
            if(initializationFunc == null)
                throw new ArgumentNullException(nameof(initializationFunc));
            _initializationFunc = initializationFunc;
        }

        public bool Reset() {
            _rwLockSlim.EnterWriteLock();
            try {
                // Returns false when nothing is cached. A factory run already in flight is not
                // affected and will still store its result afterwards.
                if(_data == null)
                    return false;
                _data = null;

                return true;
            }
            finally {
                _rwLockSlim.ExitWriteLock();
            }
        }

        public Task EnsureCacheInitializedAsync() {
            Task activeTask;

            // Only one thread at a time can hold the upgradeable lock, so checking _data and
            // creating the shared source cannot race between two initializers.
            _rwLockSlim.EnterUpgradeableReadLock();
            try {
                if(_data != null) {
                    TaskCompletionSource<bool> completedSource = new TaskCompletionSource<bool>();
                    completedSource.SetResult(true);
                    return completedSource.Task;
                }

                _rwLockSlim.EnterWriteLock();
                try {
                    // A concurrent caller gets the in-flight task, so the factory runs once for
                    // all callers waiting on it.
                    if(_activeTaskCompletionSource != null)
                        return _activeTaskCompletionSource.Task;

                    _activeTaskCompletionSource = new TaskCompletionSource<bool>();
                    activeTask = _activeTaskCompletionSource.Task;
                }
                finally {
                    _rwLockSlim.ExitWriteLock();
                }
            }
            finally {
                _rwLockSlim.ExitUpgradeableReadLock();
            }

            // The factory is called after all locks are released. If it throws synchronously, the
            // shared task is faulted and its state cleared before the exception is rethrown to
            // this caller.
            try {
                // A canceled task has a null Exception, so the cache stays empty and the shared
                // task completes normally.
                _initializationFunc()
                    .ContinueWith(t => SetResult(t.Exception, t.IsFaulted || t.IsCanceled ? default(T) : t.Result));
            }
            catch(Exception ex) {
                SetResult(ex, default(T));
                throw;
            }

            return activeTask;
        }

        public void EnsureCacheInitialized() {
            // Blocks the calling thread; a failure surfaces wrapped in an AggregateException.
            EnsureCacheInitializedAsync().Wait();
        }

        public TResult UseCacheReadOnly<TResult>(Func<T, TResult> function) {
            _rwLockSlim.EnterReadLock();
            try {
                // The value passed in is null if the cache is empty or was reset.
                return function(_data);
            }
            finally {
                _rwLockSlim.ExitReadLock();
            }
        }

        public void UseCacheReadOnly(Action<T> action) {
            UseCacheReadOnly(t => {
                action(t);
                return true;
            });
        }

        /// <summary>
        /// The write lock gives the function exclusive access, so it may mutate the cached object.
        /// </summary>
        public TResult UseCacheWritable<TResult>(Func<T, TResult> function) {
            _rwLockSlim.EnterWriteLock();
            try {
                return function(_data);
            }
            finally {
                _rwLockSlim.ExitWriteLock();
            }
        }

        public void UseCacheWritable(Action<T> action) {
            UseCacheWritable(t => {
                action(t);
                return true;
            });
        }

        protected override void Dispose(bool disposing) {
            if(disposing)
                _rwLockSlim?.Dispose();
        }

        private void SetResult(Exception exc, T result) {
            _rwLockSlim.EnterWriteLock();
            _data = exc == null ? result : default(T);
            TaskCompletionSource<bool> taskCompletionSource = _activeTaskCompletionSource;
            _activeTaskCompletionSource = null;
            _rwLockSlim.ExitWriteLock();

            // The task is completed after the lock is released, so awaiting code it resumes does
            // not run while the write lock is held.
            if(exc != null)
                taskCompletionSource.TrySetException(exc);
            else
                taskCompletionSource.TrySetResult(true);
        }
    }
}
