/*
 * Wraps a socket's NetworkStream so that "would block" socket errors are handled instead of
 * surfacing, and counts the bytes read and written along with the time of the last receive. Read
 * handles a blocked socket by switching it to blocking mode and reading once more, while Write
 * retries every 25 ms until WriteTimeout elapses. The asynchronous write path wraps the
 * framework's IAsyncResult so EndWrite knows how many bytes to count. Dispose sets a flag that
 * makes later EndRead calls report zero bytes.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Welneza.Evbelio.Protocol.Network
{
    /// <summary>
    /// A normal NetworkStream but does not throw an exception if the sockets blocks. 
    /// Instead its waits 25ms and retries. 
    /// </summary>
    /// <remarks>
    /// Reading the MSDN will help you understand the meaning of a blocked socket: 
    /// http://msdn.microsoft.com/en-us/library/vstudio/t516c5ys.aspx
    /// </remarks>
    public class BlockingNetworkStream : NetworkStream
    {
        /// <summary>
        /// Prefix all logging output with the namespace and the classname
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);

        #region Private Class - AsyncResult

        /// <summary>
        /// Pairs the framework's async result with the byte count passed to BeginWrite, since
        /// EndWrite receives no size; every IAsyncResult member forwards to the nested result, so
        /// waiting and completion checks behave as they would for the unwrapped one.
        /// </summary>
        private class AsyncResult : IAsyncResult
        {
            public IAsyncResult NestedAsyncResult { get; }
            public int Bytes { get; }

            public AsyncResult(IAsyncResult nestedAsyncResult, int bytes)
            {
                NestedAsyncResult = nestedAsyncResult;
                Bytes = bytes;
            }

            #region IAsyncResult members

            public bool IsCompleted
            {
                get { return NestedAsyncResult.IsCompleted; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return NestedAsyncResult.AsyncWaitHandle; }
            }

            public object? AsyncState
            {
                get { return NestedAsyncResult.AsyncState; }
            }

            public bool CompletedSynchronously
            {
                get { return NestedAsyncResult.CompletedSynchronously; }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Updated with Interlocked.Add because synchronous calls and async completions may run on
        /// different threads.
        /// </summary>
        private long _bytesRead;
        private long _bytesWritten;
        /// <summary>
        /// Set by Dispose before the base stream is released; only EndRead checks it.
        /// </summary>
        private bool _isTerminated;

        public BlockingNetworkStream(Socket socket) : base(socket)
        {
        }

        public BlockingNetworkStream(Socket socket, bool ownsSocket) : base(socket, ownsSocket)
        {
        }

        /// <summary>
        /// Null until the first read that returns more than zero bytes; stored in UTC.
        /// </summary>
        public DateTime? LastReceivedTimeStamp { get; private set; }

        public long BytesRead => _bytesRead;

        public long BytesWritten => _bytesWritten;

        protected override void Dispose(bool disposing)
        {
            // The flag is set first, so an EndRead arriving during or after base disposal returns
            // 0 instead of completing against the released stream.
            _isTerminated = true;
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int size)
        {
            int result;

            try
            {
                result = base.Read(buffer, offset, size);
            }
            catch (Exception e) when (e.InnerException is SocketException {SocketErrorCode: SocketError.WouldBlock})
            {
                if (Log.IsDebugEnabled)
                    Log.DebugFormat("{0} - Reading {1} bytes would block. Setting 'Blocked' again and we'll retry...", Socket.RemoteEndPoint, size);
                // NetworkStream wraps socket errors in an IOException, hence the filter on
                // InnerException. Switching the socket to blocking mode makes the single retry
                // wait for data; a second failure propagates to the caller.
                Socket.Blocking = true;
                result = base.Read(buffer, offset, size);
            }

            // A result of zero moves neither the timestamp nor the counter.
            if (result > 0)
            {
                LastReceivedTimeStamp = DateTime.UtcNow;
                Interlocked.Add(ref _bytesRead, result);
            }
            return result;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            // After Dispose the pending read is not ended on the base stream; callers see 0, the
            // usual end-of-stream value.
            if (_isTerminated) return 0;

            var result = base.EndRead(asyncResult);
            if (result > 0)
            {
                LastReceivedTimeStamp = DateTime.UtcNow;
                Interlocked.Add(ref _bytesRead, result);
            }
            return result;
        }

        public override void Write(byte[] buffer, int offset, int size)
        {
            var writeTimeout = WriteTimeout;
            // There is no stopwatch when WriteTimeout is zero or negative, so the loop then
            // retries with no time limit.
            var t = writeTimeout > 0 ? Stopwatch.StartNew() : null;
            while (true)
            {
                try
                {
                    base.Write(buffer, offset, size);
                    // Counted only after base.Write returns, and then as the full size requested.
                    Interlocked.Add(ref _bytesWritten, size);
                    break;
                }
                catch (Exception e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.WouldBlock)
                {
                    // The timeout is checked only after a blocked attempt; with WriteTimeout 100,
                    // attempts fail at about 0, 25, 50 and 75 ms with a sleep after each, and the
                    // attempt failing at about 100 ms throws.
                    if(t != null && t.ElapsedMilliseconds >= writeTimeout)
                    {
                        if(Log.IsErrorEnabled) Log.Error($"{this} - Socket blocked for {writeTimeout}ms, so the write operation timed out.", e);
                        throw new TimeoutException($"{this} - Socket blocked for {writeTimeout}ms, so the write operation timed out.", e);
                    }
                    else
                    {
                        if (Log.IsDebugEnabled) 
                            Log.Debug($"{Socket.RemoteEndPoint} - Writing {size} bytes would block. Waiting 25ms and we'll retry...");
                        Thread.Sleep(25);
                    }
                }
            }
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int size, AsyncCallback? callback, object? state)
        {
            IAsyncResult? arWrapped = null;

            var ar = base.BeginWrite(buffer, offset, size,
                                     ar =>
                                     {
                                         // The callback can run before base.BeginWrite returns;
                                         // creating the wrapper here, and only if it is absent,
                                         // gives the callback and the caller the same object.
                                         if (arWrapped == null) arWrapped = new AsyncResult(ar, size);
                                         callback?.Invoke(arWrapped);
                                     }, state);
            // If the callback has not run yet, the wrapper is built from the returned result
            // instead.
            if (arWrapped == null) arWrapped = new AsyncResult(ar, size);

            return arWrapped;
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            // The cast means only results from this class's BeginWrite are accepted; any other
            // IAsyncResult throws InvalidCastException.
            var wrapper = (AsyncResult) asyncResult;
            base.EndWrite(wrapper.NestedAsyncResult);
            // Bytes are counted after EndWrite succeeds; a failed write throws first and leaves
            // the counter unchanged.
            Interlocked.Add(ref _bytesWritten, wrapper.Bytes);
        }

        /// <summary>
        /// Goes through BeginWrite and EndWrite, which count the bytes; Mono's NetworkStream would
        /// write past them.
        /// </summary>
        public override Task WriteAsync(byte[] buffer, int offset, int size, CancellationToken cancellationToken)
        {
            return Task.Factory.FromAsync(BeginWrite, EndWrite, buffer, offset, size, null);
        }

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Falls back to the default type name when the socket has no remote endpoint; the
            // timeout messages in Write use this text.
            return Socket.RemoteEndPoint?.ToString() ?? base.ToString();
        }

        #endregion
    }
}
