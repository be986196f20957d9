using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Common.Utility
{
   /// <summary>
   /// A utility class for debouncing actions with support for cancellation.
   /// Per Instance debouncing, to have per source debouncing, create a new instance per source.
   /// </summary>
   public class ThrottledAction
   {
      /// <summary>
      /// Shared completed task. It is the initial _lastTask and the result of wrapped synchronous
      /// actions.
      /// </summary>
      private static readonly Task CompletedTask = Task.FromResult(true);

      Task _lastTask = CompletedTask;
      CancellationTokenSource _cts = new CancellationTokenSource();
      /// <summary>
      /// MinValue makes the first call run without waiting.
      /// </summary>
      DateTime _lastInvokedUtc = DateTime.MinValue;
      /// <summary>
      /// Non-null while a run is queued. Holds the latest requested action, which replaces any
      /// earlier one.
      /// </summary>
      private Func<Task> _pendingAction;

      /// <summary>
      /// Throttles or debounces an action with a specific time interval. 
      /// The action will be delayed by @debounceInterval. While in the debounced
      /// state only the last request to run the action is retained. 
      ///
      /// You must call Cancel() to cancel an action actions.
      /// </summary>
      /// <param name="action">The action that is to be throttled.</param>
      /// <param name="debounceInterval">The time to wait before invoking the throttled method</param>
      /// <param name="continueOnCapturedContext"></param>
      public void Throttle(TimeSpan debounceInterval, Action action,  bool continueOnCapturedContext = true)
         => Throttle(debounceInterval, () => { action(); return CompletedTask; }, continueOnCapturedContext);

      /// <summary>
      /// Throttles or debounces an async action with a specific time interval. 
      /// The action will be delayed by @debounceInterval. While in the debounced
      /// state only the last request to run the action is retained. 
      ///
      /// You must call Cancel() to cancel an action actions.
      ///
      /// </summary>
      /// <param name="asyncAction">The action that is to be throttled.</param>
      /// <param name="debounceInterval">The time to wait before invoking the throttled method</param>
      /// <param name="continueOnCapturedContext"></param>
      public void Throttle(TimeSpan debounceInterval, Func<Task> asyncAction, bool continueOnCapturedContext = true)
      {
         // invalidate any previous task. Since only one thread at a time
         // can update the task _pendingAction must be set after this call
         var prevTask = Interlocked.Exchange(ref _pendingAction, asyncAction);

         // if not pending previously start a new task
         // pending state means there's a task running and awaiting completion
         if (prevTask == null)
            _lastTask = ThrottleActionAsync();

         // local async function
         async Task ThrottleActionAsync()
         {
            // wait for any required delay
            var remaining = DateTime.UtcNow - _lastInvokedUtc;
            // The interval counts from the start of the last run. Example: with an interval of 100
            // ms and a last run 30 ms ago, it waits 70 ms. If the last run was more than 100 ms
            // ago, it runs at once on the calling thread.
            if (remaining < debounceInterval)
            {
               try
               {
                  // The token is read when the wait starts. Cancel swaps in a fresh source, so
                  // only waits begun before Cancel are ended.
                  await Task.Delay(debounceInterval - remaining, _cts.Token).ConfigureAwait(continueOnCapturedContext);
               }
               catch (OperationCanceledException)
               {
                  // Cancel already cleared the pending action, so nothing runs and the next
                  // Throttle starts a new task.
                  return;
               }
            }

            // Stamped before the action runs, so a long action does not lengthen the next wait.
            _lastInvokedUtc = DateTime.UtcNow;

            // grab the latest pending action and release the pending lock
            var action = Interlocked.Exchange(ref _pendingAction, null);

            // if null was returned a new thread stole us, 
            // but we still got to fire this method
            if (action != null)
               await action().ConfigureAwait(false);
         }
      }

      /// <summary>
      /// Cancel any pending throttling.
      /// This allows for resetting back into normal mode.
      ///
      /// Note: throttling may not cancel if an async method
      /// dispatched doesn't accept a cancellation token.
      /// </summary>
      public void Cancel()
      {
         // The source is swapped before the action is cleared, so a Throttle call that starts a
         // fresh task meanwhile waits on the new, uncancelled token.
         var cts = Interlocked.Exchange(ref _cts, new CancellationTokenSource());
         // Clearing lets the next Throttle call start a fresh task instead of only replacing the
         // action.
         Interlocked.Exchange(ref _pendingAction, null);
         cts.Cancel();
      }

      /// <summary>
      /// Allows waiting on a pending throttle operation.
      /// WARNING: If a pending actions are canceled this will not complete
      /// and potentially wait indefinitely. Call Throttle() to start a 
      /// new Task against this instance.
      /// </summary>
      public Task WaitForPendingAsync()
         => _lastTask;
   }
}
