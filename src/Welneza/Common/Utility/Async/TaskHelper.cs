using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Rpc.Logging;

namespace Welneza.Common.Utility.Async
{
    public static class TaskHelper {
        /// <summary>
        /// Lets the caller stop waiting on a task without stopping it; the returned task is
        /// cancelled once the token fires, while the original keeps running.
        /// </summary>
        public static Task<T> WithCancellationAsync<T>(this Task<T> task, CancellationToken cancellationToken) {
            if(task.IsCompleted || !cancellationToken.CanBeCanceled)
                return task;

            return task.ContinueWith(t => {
                // only observe the exception if cancellation has been requested
                // if the task completes after timeout, the underlying operation will still happen
                // and if it encounters an exception, it would otherwise be unobserved and sometimes result in the process crashing
                if(cancellationToken.IsCancellationRequested) {
                    // only observe the exception, do not throw it
                    _ = t.Exception;
                }

                return t.GetAwaiter().GetResult();
            }, TaskContinuationOptions.ExecuteSynchronously).ContinueWith(completedTask => completedTask.GetAwaiter().GetResult(), cancellationToken, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public static Task WithCancellationAsync(this Task task, CancellationToken cancellationToken) {
            if(task.IsCompleted || !cancellationToken.CanBeCanceled)
                return task;

            return task.ContinueWith(t => {
                // only observe the exception if cancellation has been requested
                // if the task completes after timeout, the underlying operation will still happen
                // and if it encounters an exception, it would otherwise be unobserved and sometimes result in the process crashing
                if(cancellationToken.IsCancellationRequested) {
                    // only observe the exception, do not throw it
                    _ = t.Exception;
                }

                t.GetAwaiter().GetResult();
            }, TaskContinuationOptions.ExecuteSynchronously).ContinueWith(completedTask => completedTask.GetAwaiter().GetResult(), cancellationToken, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// Logs only faults: continuation options skip successful and cancelled tasks. Caller
        /// details identify where the task was dropped.
        /// </summary>
        public static void IgnoreTask(this Task task, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0) {
            task.ContinueWith(t => {
                using(LogContext logContext = new LogContext())
                    logContext.Exception(LogLevel.Error, "Ignored Task Exception", t.Exception, new LogProps(new LogProp("task", task.ToString()), new LogProp("member", memberName), new LogProp("file", sourceFilePath), new LogProp("line", sourceLineNumber)));
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
