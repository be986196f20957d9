/*
 * Extension methods that run work inside a nested lock count on an IAsyncDeferrable. Only when the
 * outermost call finishes does the count drop to zero and deferred work get released
 * asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Welneza.Common.Utility.Async
{
    public static class AsyncDeferrableHelper
    {
        public static async Task DeferAsync(this IAsyncDeferrable asyncDeferrable, Action action) {
            asyncDeferrable.IncrementLock();
            try {
                action();
            }
            finally {
                // Inner nested calls only decrement the count; the release runs even if the action
                // throws.
                if(asyncDeferrable.DecrementLock() == 0)
                    await asyncDeferrable.ReleaseDeferredAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The count covers only the call that creates the task, not the task's completion. Unwrap
        /// flattens the resulting Task&lt;Task&gt;.
        /// </summary>
        public static Task DeferAsync(this IAsyncDeferrable asyncDeferrable, Func<Task> function) => asyncDeferrable.InternalDeferAsync(function).Unwrap();

        public static Task<T> DeferAsync<T>(this IAsyncDeferrable asyncDeferrable, Func<Task<T>> function) => asyncDeferrable.InternalDeferAsync(function).Unwrap();

        private static async Task<T> InternalDeferAsync<T>(this IAsyncDeferrable asyncDeferrable, Func<T> function) {
            asyncDeferrable.IncrementLock();
            try {
                return function();
            }
            finally {
                if(asyncDeferrable.DecrementLock() == 0)
                    await asyncDeferrable.ReleaseDeferredAsync().ConfigureAwait(false);
            }
        }
    }
}
