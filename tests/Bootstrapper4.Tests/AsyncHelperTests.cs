/*
 * Exercises the utility library's timing and task helpers with real sleeps and waits. It covers a
 * delayed action with a quiet period and a maximum wait, a throttled action, interval and async
 * workers, an async cache that fills once, nested deferral with a single release, and task
 * cancellation and ignoring. The ignoring case logs through an ambient LogContext. The tests share
 * no state. The timing checks use wide bounds because they depend on wall-clock scheduling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Async;
using Welneza.Rpc.Logging;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class AsyncHelperTests
    {
        [Fact]
        public void DelayedExecutionWaitsForQuietButNotPastTheMaximum()
        {
            var runs = 0;
            using (var delayed = new DelayedExecution(() => Interlocked.Increment(ref runs), TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(600)))
            {
                var end = DateTime.UtcNow.AddMilliseconds(1500);
                while (DateTime.UtcNow < end)
                {
                    delayed.TriggerDelayedAction();
                    Thread.Sleep(50);
                }

                // Triggers come every 50 ms for 1.5 s, so the 300 ms quiet period never passes and
                // only the 600 ms maximum can force a run. That gives about 1500 / 600 = 2 runs; 1
                // to 3 are allowed for scheduling slack.
                Assert.InRange(runs, 1, 3);
                // After 700 ms idle, any pending run has happened. One more trigger must not run
                // within 100 ms, but must run by 600 ms, once its 300 ms quiet period has passed.
                Thread.Sleep(700);
                var settled = runs;
                delayed.TriggerDelayedAction();
                Thread.Sleep(100);
                Assert.Equal(settled, runs);
                Thread.Sleep(500);
                Assert.Equal(settled + 1, runs);
            }
        }

        [Fact]
        public void ThrottledActionRunsTheLastRequestOnce()
        {
            var runs = new List<int>();
            var throttled = new ThrottledAction();
            throttled.Throttle(TimeSpan.FromMilliseconds(200), () => runs.Add(1), false);
            throttled.Throttle(TimeSpan.FromMilliseconds(200), () => runs.Add(2), false);
            throttled.Throttle(TimeSpan.FromMilliseconds(200), () => runs.Add(3), false);
            Assert.True(throttled.WaitForPendingAsync().Wait(5000));

            throttled.Throttle(TimeSpan.FromMilliseconds(200), () => runs.Add(4), false);
            throttled.Cancel();
            Thread.Sleep(400);

            // Three requests arrive within one 200 ms window. The test expects the first to run
            // and then only the last one, 3. Request 4 is cancelled before its delay ends, so it
            // never runs.
            Assert.Equal(new[] { 1, 3 }, runs);
        }

        [Fact]
        public void WorkersRepeatUntilDoneAndStopOnDispose()
        {
            var calls = 0;
            var errors = new List<string>();
            using (var done = new ManualResetEventSlim())
            using (WorkerTask.RunWorkerWithInterval(TimeSpan.FromMilliseconds(10), () =>
                   {
                       // Call 2 throws; the worker is expected to pass the exception to the error
                       // callback and go on. Calls 1 and 3 return true to repeat, and call 4
                       // returns false to stop.
                       if (Interlocked.Increment(ref calls) == 2)
                           throw new InvalidOperationException("second");
                       if (calls < 4)
                           return true;
                       done.Set();
                       return false;
                   }, e => errors.Add(e.Message), false, true))
            {
                Assert.True(done.Wait(5000));
            }

            // The pause checks that no fifth call comes after the worker returned false and was
            // disposed.
            Thread.Sleep(100);
            Assert.Equal(4, calls);
            Assert.Equal(new[] { "second" }, errors);

            var cancelled = false;
            var worker = WorkerTask.RunAsyncWorker(async token =>
            {
                try
                {
                    await Task.Delay(Timeout.Infinite, token);
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                }
            });
            // Dispose is expected to cancel the token and wait for the delegate, since cancelled
            // is checked right after with no sleep.
            worker.Dispose();
            Assert.True(cancelled);
        }

        [Fact]
        public async Task AsyncCacheFillsOnceAndAfterReset()
        {
            var fills = 0;
            var gate = new TaskCompletionSource<bool>();
            using (var cache = new AsyncCache<string>(async () =>
                   {
                       Interlocked.Increment(ref fills);
                       await gate.Task.ConfigureAwait(false);
                       return "data" + fills;
                   }))
            {
                // Both calls start before the gate opens, so the second must join the fill the
                // first started, and fills stays 1.
                var first = cache.EnsureCacheInitializedAsync();
                var second = cache.EnsureCacheInitializedAsync();
                gate.SetResult(true);
                await Task.WhenAll(first, second);

                Assert.Equal(1, fills);
                Assert.Equal("data1", cache.UseCacheReadOnly(d => d));
                // Reset returns true here because data was held. The cache then reads null until
                // it is filled again, here synchronously, which gives data2.
                Assert.True(cache.Reset());
                Assert.Null(cache.UseCacheReadOnly(d => d));
                cache.EnsureCacheInitialized();
                Assert.Equal("data2", cache.UseCacheReadOnly(d => d));
            }

            using (var failing = new AsyncCache<string>(() => Task.FromException<string>(new InvalidOperationException("down"))))
            {
                // A failing fill is expected to surface as an AggregateException wrapping the
                // fill's own exception, and to leave the cache empty.
                var error = await Assert.ThrowsAsync<AggregateException>(() => failing.EnsureCacheInitializedAsync());
                Assert.IsType<InvalidOperationException>(error.InnerException);
                Assert.Null(failing.UseCacheReadOnly(d => d));
            }
        }

        /// <summary>
        /// Counts releases so the test can see when DeferAsync lets go; the lock counter changes
        /// through Interlocked.
        /// </summary>
        private class Deferrable : IAsyncDeferrable
        {
            private int _locks;

            public int Releases { get; private set; }

            public void IncrementLock() => Interlocked.Increment(ref _locks);

            public int DecrementLock() => Interlocked.Decrement(ref _locks);

            public Task ReleaseDeferredAsync()
            {
                Releases++;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task DeferredWorkIsReleasedByTheOutermostCall()
        {
            var deferrable = new Deferrable();

            // The inner DeferAsync runs while the outer call holds the lock, so it must not
            // release; only the outer call releases, once. A throwing action still releases (count
            // 2) and its exception reaches the caller.
            var result = await deferrable.DeferAsync(async () =>
            {
                await deferrable.DeferAsync(() => { });
                Assert.Equal(0, deferrable.Releases);
                return 42;
            });

            Assert.Equal(42, result);
            Assert.Equal(1, deferrable.Releases);
            await Assert.ThrowsAsync<InvalidOperationException>(() => deferrable.DeferAsync(() => throw new InvalidOperationException()));
            Assert.Equal(2, deferrable.Releases);
        }

        [Fact]
        public async Task TasksCanBeLeftOrIgnored()
        {
            var never = new TaskCompletionSource<int>().Task;
            using (var cancellation = new CancellationTokenSource(100))
            {
                // A task that never completes is abandoned when the token fires after 100 ms,
                // while an already finished task gives its result.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => never.WithCancellationAsync(cancellation.Token));
            }

            Assert.Equal(5, await Task.FromResult(5).WithCancellationAsync(CancellationToken.None));

            var logger = new RecordingLogger();
            using (new LogContext(logger, LogLevel.Information, true))
            {
                Task.FromException(new InvalidOperationException("lost")).IgnoreTask();
            }

            // IgnoreTask is expected to log a faulted task's exception at Error to the ambient
            // logger, naming the calling member.
            Assert.Contains(logger.Lines, l => l.StartsWith("Error Ignored Task Exception: ") && l.Contains("member=TasksCanBeLeftOrIgnored"));
        }
    }
}
