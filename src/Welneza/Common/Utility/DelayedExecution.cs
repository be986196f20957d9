using System;
using System.Reflection;
using System.Threading;
using log4net;

namespace Welneza.Common.Utility
{
   /// <summary>
   /// A utility class to execute an action after a given delay.
   /// 
   /// If it is triggered multiple times the delay is reset,
   /// so the following example would only produce ONE result:
   /// 
   ///   var delayedExecution = new DelayedExecution(() => Log.Info("Do something"), TimeSpan.FromMilliseconds(50));
   ///   Thread.Sleep(10);
   ///   delayedExecution.TriggerDelayedAction(); // Action ignored
   ///   Thread.Sleep(10);
   ///   delayedExecution.TriggerDelayedAction(); // Action ignored
   ///   Thread.Sleep(10);
   ///   delayedExecution.TriggerDelayedAction(); // Action ignored
   ///   }
   /// 
   /// If TriggerDelayedAction is called more than 10 ms after the last call,
   /// a new timer is started and the given delayedAction is called after another given delay.
   /// </summary>
   public sealed class DelayedExecution : IDisposable
   {
      /// <summary>
      /// Guards _firstTrigger. The timer is created stopped; its callback runs on a thread-pool
      /// thread unless a helper routes the action elsewhere.
      /// </summary>
      private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private readonly object _sync = new object();
      private readonly Timer _delayedExecutionTimer;
      private readonly Action _action;
      private readonly TimeSpan _minDelay;
      private readonly TimeSpan? _maxDelay;
      private DateTime? _firstTrigger;
      private readonly ISynchronizationContextHelper _synchronizationContextHelper;
      private bool _isDisposed;

      public DelayedExecution(Action action, TimeSpan minDelay) : this(action, minDelay, null, null)
      {
      }

      public DelayedExecution(Action action, TimeSpan minDelay, TimeSpan? maxDelay) : this(action, minDelay, maxDelay, null)
      {
      }

      public DelayedExecution(Action action, TimeSpan minDelay, ISynchronizationContextHelper synchronizationContextHelper)
            : this(action, minDelay, null, synchronizationContextHelper) {}

      public DelayedExecution(Action action, TimeSpan minDelay, TimeSpan? maxDelay, ISynchronizationContextHelper synchronizationContextHelper)
      {
         // The 10 ms floor matches the window in TriggerDelayedAction within which repeated
         // triggers are ignored.
         if (minDelay < TimeSpan.FromMilliseconds(10.0))
            throw new ArgumentOutOfRangeException("minDelay", "Delay cannot be less than 10 millisecond.");
         // A maxDelay of zero is allowed and makes every accepted trigger run the action at once
         // on the calling thread.
         if (maxDelay.HasValue && maxDelay.Value < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException("maxDelay", "MaxTotalTimeOut cannot be negative.");

         _action = action ?? throw new ArgumentNullException("action");
         _minDelay = minDelay;
         _maxDelay = maxDelay;
         _synchronizationContextHelper = synchronizationContextHelper;

         _delayedExecutionTimer = new Timer(_ => RunAction(), null, Timeout.Infinite, Timeout.Infinite);
      }

      public void TriggerDelayedAction()
      {
         DateTime startTime;
         lock (_sync)
         {
            // Triggers within 10 ms of the first trigger of a cycle are dropped. Later ones
            // restart the countdown.
            if (_firstTrigger.HasValue)
            {
               // Ignore action if current time is near first Trigger time
               // (Protection against double calls/Repaints etc.)
               if ((DateTime.UtcNow - _firstTrigger.Value) < TimeSpan.FromMilliseconds(10))
                  return;
            }
            else
            {
               _firstTrigger = DateTime.UtcNow;
            }
            startTime = _firstTrigger.Value;
         }

         // minDelay counts from this trigger and maxDelay from the cycle start, so triggers keep
         // postponing the action, but never past maxDelay.
         var now = DateTime.UtcNow;
         var dueTime = now + _minDelay;
         if (_maxDelay.HasValue)
         {
            var maxDue = startTime + _maxDelay.Value;
            if (dueTime > maxDue)
               dueTime = maxDue;
         }
         var remainingTime = dueTime - now;

         // Reached once maxDelay has passed since the cycle start.
         if (remainingTime <= TimeSpan.Zero)
         {
            RunAction();
         }
         else
         {
            // Change restarts the countdown from now. Example: with minDelay 50 ms and no maxDelay,
            // accepted triggers at 0 and 20 ms run the action at about 70 ms. Fractional
            // milliseconds are truncated.
            _delayedExecutionTimer.Change((int)remainingTime.TotalMilliseconds, Timeout.Infinite);
         }
      }

      private void StopTimer()
      {
         _delayedExecutionTimer.Change(Timeout.Infinite, Timeout.Infinite);
         lock (_sync)
            _firstTrigger = null;
      }

      private void RunAction()
      {
         // Stopping the timer and clearing the cycle before the action means a trigger raised
         // during the action starts a new cycle.
         StopTimer();

         try
         {
            if (_synchronizationContextHelper != null)
            {
               // Send blocks the timer thread until the action finishes on the registered context.
               _synchronizationContextHelper.Send(_action);
            }
            else
            {
               _action();
            }
         }
         catch (Exception e)
         {
            // Exceptions are logged and dropped so they do not reach the timer thread.
            if (Log.IsErrorEnabled)
               Log.Error("Delayed task raised exception (swallowed silently)", e);
         }
      }

      #region IDisposable members
      public void Dispose() 
      {
         if (_isDisposed)
            return;

         _delayedExecutionTimer.Dispose();

         _isDisposed = true;
      }
      #endregion 
   }
}
