/*
 * Completion of one sent command, finished by whichever comes first: the response, the timeout
 * timer, Cancel or a send error. Complete runs once; it stops the timer, stores the outcome, tells
 * the owner, then runs the callback and sets the wait handle. GetResponse returns or throws that
 * outcome.
 */
using System;
using System.Threading;
using System.Xml;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// A command waiting for its response. It completes once: with the response, a timeout, a
    /// cancellation or an error. The callback runs before the wait handle is set.
    /// </summary>
    public class AsyncResult : IAsyncResult
    {
        private readonly AsyncCallback _callback;
        private readonly Action<AsyncResult> _completed;
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private Timer _timer;
        private int _isCompleted;
        private XmlElement _response;
        private Exception _exception;
        private volatile bool _hasResult;

        internal AsyncResult(int blockNumber, TimeSpan timeout, AsyncCallback callback, object state, Action<AsyncResult> completed)
        {
            BlockNumber = blockNumber;
            AsyncState = state;
            _callback = callback;
            _completed = completed;
            // With an infinite period the timer fires once, after timeout, completing with a
            // TimeoutException that names the block number.
            _timer = new Timer(_ => Complete(null, new TimeoutException($"No response to command #{blockNumber} within {timeout}.")), null, timeout, Timeout.InfiniteTimeSpan);
        }

        public int BlockNumber { get; }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle => _waitHandle;

        public bool CompletedSynchronously => false;

        public bool IsCompleted => _isCompleted != 0;

        /// <summary>
        /// Completes the command with an OperationCanceledException.
        /// </summary>
        public void Cancel()
        {
            Complete(null, new OperationCanceledException());
        }

        internal void Complete(XmlElement response, Exception exception)
        {
            // Only the first caller continues, so a response after a timeout, or a timeout after a
            // response, is dropped here.
            if (Interlocked.Exchange(ref _isCompleted, 1) != 0)
                return;

            Interlocked.Exchange(ref _timer, null)?.Dispose();
            _response = response;
            _exception = exception;
            _hasResult = true;
            _completed(this);
            try
            {
                _callback?.Invoke(this);
            }
            finally
            {
                // Set in finally so waiters in GetResponse are released even when the callback
                // throws.
                _waitHandle.Set();
            }
        }

        internal XmlElement GetResponse()
        {
            // _hasResult is set before the callback runs, so a callback calling GetResponse, as
            // EndSendCommand does, gets the outcome without waiting for the handle that is set
            // only afterwards.
            if (!_hasResult)
                _waitHandle.WaitOne();
            if (_exception != null)
                throw _exception;
            return _response;
        }
    }
}
