using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Common.Utility
{
   /// <summary>
   /// Disposing any handle returned here cancels the worker and blocks until its task ends.
   /// </summary>
   public static class WorkerTask
   {
      /// <summary>
      /// Starts an asynchronous worker. It is the callers responsibility to synchronize access to shared state used by the worker.
      /// 
      /// Just like usual tasks, the worker's asynchroously executed code will run in the calling thread until the first await (or until the end of the code passed in, if it doesn't contain any awaits).
      /// You can pass any action or function into this method, as long as it accepts a CancellationToken.
      /// 
      /// The disposed worker task handle will signal the task's CancellationToken and wait for the task to complete.
      /// The caller is responsible for passing the handle's cancellation token into whatever code is running the worker context
      ///    where it will be propagated into the task provided.
      /// </summary>
      /// <param name="asyncAction"></param>
      /// <returns></returns>
      public static IDisposable RunAsyncWorker(Func<CancellationToken, Task> asyncAction)
      {
         var cancellationTokenSource = new CancellationTokenSource();
         // asyncAction runs on the calling thread until its first await. An exception thrown
         // before then reaches the caller, and no handle is returned.
         var task = asyncAction(cancellationTokenSource.Token);
         return new WorkerTaskHandle(cancellationTokenSource, task);
      }

      /// <summary>
      /// Starts a worker task that repeats the given function call with a given delay until the function
      /// returns False. The handle will signal cancellation to the worker, and wait for it to complete
      /// its current iteration.
      /// 
      /// The methods also return a handle, that will allow the caller to cancel and wait for the worker to finish:
      /// 
      ///    var operation = # start worker stuff #
      ///    operation.Dispose();
      /// 
      /// The continueOnCapturedContext parameter has the same meaning as the related parameter of Task related
      /// calls like ConfigureAwait. It defaults to true to allow mimicking the behaviour of the calling environment.
      /// 
      /// Set it to false, if the worker task is running in the background and only doesn't start on a different
      /// thread aftered the await.
      /// 
      /// For more control over the functioning of the method, use the overload with the func returning Task, since
      /// no code before the awaits in asynchronous methods will run on different threads.
      /// </summary>
      /// <param name="ts"></param>
      /// <param name="func"></param>
      /// <param name="exceptionCallback"></param>
      /// <param name="continueOnCapturedContext"></param>
      public static IDisposable RunWorkerWithInterval(TimeSpan ts, Func<bool> func, Action<Exception> exceptionCallback, bool continueOnCapturedContext = true, bool initialRun = false)
         => RunWorkerWithInterval(ts, _ => func(), exceptionCallback, continueOnCapturedContext, initialRun);

      /// <summary>
      /// Action overloads always report true, so only cancellation or a throwing callback ends the
      /// loop.
      /// </summary>
      public static IDisposable RunWorkerWithInterval(TimeSpan ts, Action<CancellationToken> action, Action<Exception> exceptionCallback, bool continueOnCapturedContext = true, bool initialRun = false)
         => RunWorkerWithInterval(ts, _ => { action(_); return true; }, exceptionCallback, continueOnCapturedContext, initialRun);

      public static IDisposable RunWorkerWithInterval(TimeSpan ts, Action action, Action<Exception> exceptionCallback, bool continueOnCapturedContext = true, bool initialRun = false)
         => RunWorkerWithInterval(ts, _ => { action(); return true; }, exceptionCallback, continueOnCapturedContext, initialRun);

      public static IDisposable RunWorkerWithInterval(TimeSpan ts, Func<CancellationToken, bool> func, Action<Exception> exceptionCallback, bool continueOnCapturedContext = true, bool initialRun = false)
      {
         var cancellationTokenSource = new CancellationTokenSource();
         // With initialRun true, the first func call happens on the calling thread before this
         // returns.
         var task = RunWorkerWithIntervalAsync(ts, func, exceptionCallback, cancellationTokenSource.Token, continueOnCapturedContext, initialRun);
         return new WorkerTaskHandle(cancellationTokenSource, task);
      }

      /// <summary>
      /// Stops when func returns false, on cancellation, or when exceptionCallback throws.
      /// </summary>
      static async Task RunWorkerWithIntervalAsync(TimeSpan ts, Func<CancellationToken, bool> func, Action<Exception> exceptionCallback, CancellationToken cancellationToken, bool continueOnCapturedContext = true, bool initialRun = false)
      {
         if (initialRun)
         {
            if (cancellationToken.IsCancellationRequested)
               throw new TaskCanceledException();
            // Returning false from the initial run ends the worker before any delay.
            if (!RunFunc(func, exceptionCallback, cancellationToken))
               return;
         }

         while (!cancellationToken.IsCancellationRequested)
         {
            try
            {
               // The interval counts from the end of the previous call, so runs are not at a fixed
               // rate. Example: ts of 1 s and a call taking 300 ms give a call about every 1.3 s.
               await Task.Delay(ts, cancellationToken).ConfigureAwait(continueOnCapturedContext);
            }
            catch (OperationCanceledException)
            {
               // Cancellation ends the task normally rather than as cancelled, so disposing the
               // handle does not throw for it.
               return;
            }

            if (!RunFunc(func, exceptionCallback, cancellationToken))
               return;
         }
      }

      /// <summary>
      /// The base methds with Func to allow for more complex functions to be run. It gives you full control over
      /// the behaviour of the awaited call.
      /// </summary>
      /// <param name="ts"></param>
      /// <param name="func"></param>
      /// <param name="exceptionCallback"></param>
      /// <param name="continueOnCapturedContext"></param>
      public static IDisposable RunAsyncWorkerWithInterval(TimeSpan ts, Func<CancellationToken, Task<bool>> func, Action<Exception> exceptionCallback, bool continueOnCapturedContext = true, bool initialRun = false)
      {
         var cancellationTokenSource = new CancellationTokenSource();
         var task = RunAsyncWorkerWithIntervalAsync(ts, func, exceptionCallback, cancellationTokenSource.Token, continueOnCapturedContext, initialRun);
         return new WorkerTaskHandle(cancellationTokenSource, task);
      }

      static async Task RunAsyncWorkerWithIntervalAsync(TimeSpan ts, Func<CancellationToken, Task<bool>> func, Action<Exception> exceptionCallback, CancellationToken cancellationToken, bool continueOnCapturedContext = true, bool initialRun = false)
      {
         if (initialRun)
         {
            if (cancellationToken.IsCancellationRequested)
               throw new TaskCanceledException();
            if (!await RunFuncAsync(func, exceptionCallback, cancellationToken).ConfigureAwait(false))
               return;
         }

         while (!cancellationToken.IsCancellationRequested)
         {
            // Cancel task on cancel even if current delay has not yet passed
            // The resulting exception is swallowed silently
            // See https://blogs.msdn.microsoft.com/pfxteam/2011/10/24/crafting-a-task-timeoutafter-method/
            try
            {
               // Exceptions from func, including OperationCanceledException, are caught in
               // RunFuncAsync and passed to the callback. The loop then ends at the next token
               // check.
               await Task.Delay(ts, cancellationToken).ConfigureAwait(continueOnCapturedContext);
               if (!await RunFuncAsync(func, exceptionCallback, cancellationToken).ConfigureAwait(false))
                  return;
            }
            catch (OperationCanceledException)
            {
               return;
            }
         }
      }

      static bool RunFunc(Func<CancellationToken, bool> func, Action<Exception> exceptionCallback, CancellationToken cancellationToken)
      {
         try
         {
            return func(cancellationToken);
         }
         catch (Exception e)
         {
            // With no callback the exception is dropped. An exception thrown by the callback
            // itself faults the worker task, and Dispose rethrows it as AggregateException.
            exceptionCallback?.Invoke(e);
         }
         // A failed call counts as true, so the worker keeps running after an error.
         return true;
      }

      static async Task<bool> RunFuncAsync(Func<CancellationToken, Task<bool>> func, Action<Exception> exceptionCallback, CancellationToken cancellationToken)
      {
         try
         {
            return await func(cancellationToken).ConfigureAwait(false);
         }
         catch (Exception e)
         {
            exceptionCallback?.Invoke(e);
         }
         return true;
      }

      private sealed class WorkerTaskHandle : IDisposable
      {
         private readonly CancellationTokenSource _cts;
         private readonly Task _task;
         private bool _isDisposed;

         public WorkerTaskHandle(CancellationTokenSource cts, Task task)
         {
            this._cts = cts;
            this._task = task;
         }

         /// <summary>
         /// Cancels, then blocks until the worker finishes its current call. With
         /// continueOnCapturedContext true, do not dispose on the captured context's thread,
         /// because the worker needs that thread to resume and Wait would not return.
         /// </summary>
         public void Dispose()
         {
            if (_isDisposed)
               return;
            _isDisposed = true;
            _cts.Cancel();
            _task.Wait();
         }
      }
   }
}
