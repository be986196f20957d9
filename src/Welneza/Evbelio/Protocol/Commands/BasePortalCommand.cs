/*
 * Base for outgoing portal commands. CreateCommandAsync stores the connection and destination,
 * marks the command as executing and asks the subclass for its XML. ProcessResponse then either
 * finishes at once or, for a response with a command-id but no command-result, registers a
 * progress callback and waits for the server's final report. Completion is published through a
 * TaskCompletionSource that WaitForCompletionAsync awaits, after any registered background tasks
 * finish. StopAsync sends a single StopCommand, and PostStopInternal unregisters the callback and
 * calls CleanUp, which disposes the streams and clears the executing state. The _sync lock guards
 * the executing flag and the stream collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using log4net;
using Welneza.Common.Utility.Async;
using Welneza.Evbelio.Protocol.Protocol;
using Welneza.Evbelio.Protocol.Utility;

namespace Welneza.Evbelio.Protocol.Commands
{
    public abstract class BasePortalCommand : IPortalCommand
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returned by StopAsync when there is no long-running command to stop.
        /// </summary>
        private static readonly Task _completedTask = Task.FromResult(true);

        private readonly object _sync = new object();
        /// <summary>
        /// With RunContinuationsAsynchronously, awaiters of WaitForCompletionAsync do not run
        /// inline inside TrySetResult on the thread that raises completion.
        /// </summary>
        private readonly TaskCompletionSource<string> _commandCompletedTaskCompletionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// A separate lock, so creating the single stop task does not take _sync, which
        /// PostStopInternal and CleanUp use.
        /// </summary>
        private readonly object _stopLock = new object();
        /// <summary>
        /// Filled by RegisterTask; completion waits for every task in it.
        /// </summary>
        private readonly IList<Task> _backgroundTasks = new List<Task>();

        private bool _isExecuting;
        /// <summary>
        /// Outgoing streams keyed by stream id, created on first use, removed when a stream closes
        /// and disposed by CleanUp.
        /// </summary>
        private IDictionary<int, EvbelioStream> _streams;
        private IList<Stream> _registeredStreams;

        private EvbelioConnection _evbelioConnection;
        private EvbelioAddress _destination;

        /// <summary>
        /// Non-null only while a long-running command is active on the server; StopAsync and
        /// CleanUp depend on it.
        /// </summary>
        private Guid? _commandId;
        private Task _stopTask;
        /// <summary>
        /// Ensures the PostStopInternal body runs once, whether it is reached through StopAsync or
        /// through the final progress report.
        /// </summary>
        private bool _autoStopCalled;
        /// <summary>
        /// Set after the Completed event is raised; RaiseEvent drops any later events.
        /// </summary>
        private bool _isCompleted;

        protected abstract Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination);

        public TimeSpan? Timeout { get; set; }

        public bool IsExecuting
        {
            get
            {
                lock (_sync)
                {
                    return _isExecuting;
                }
            }

            private set
            {
                lock (_sync)
                {
                    _isExecuting = value;
                }
            }
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;
        public event EventHandler<CommandStoppedEventArgs> CommandCompleted;

        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// Must come before ProcessResponse, which uses the stored connection and destination.
        /// Setting IsExecuting here locks the properties guarded by SetWhenNotExecuting.
        /// </summary>
        public Task<XmlElement> CreateCommandAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            _evbelioConnection = evbelioConnection;
            _destination = destination;
            IsExecuting = true;
            return GetCommandXmlAsync(evbelioConnection, destination);
        }

        public void ProcessResponse(XmlElement xmlResponse)
        {
            var resultCode = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "result");

            if (resultCode == "ok")
            {
                var commandId = EvbelioCommandHelper.GetGuidFromNode(xmlResponse, "command-id");
                var commandResult = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "command-result");

                // Three cases. A command-id with no command-result registers the callback, and
                // completion comes later. A command-id with a command-result completes now with
                // that result. No command-id completes now with the command-result, or "ok" when
                // it is absent.
                if (commandId != null && commandResult == null)
                {
                    _commandId = commandId;
                    _evbelioConnection.RegisterProgressCallback(_destination, _commandId.Value, OnProgressCallback);
                }

                // Runs after the callback is registered and before completion is raised, so
                // completion handlers see the values the subclass parsed.
                ProcessResponse(_evbelioConnection, _destination, xmlResponse);

                if (commandId != null)
                {
                    if (commandResult != null)
                    {
                        RaiseCompletedEvent(commandResult);
                    }
                }
                else
                {
                    // For example, result "ok" with no command-result completes with "ok", which
                    // WaitForCompletionAsync treats as success. A command-result of "denied" would
                    // make the wait throw.
                    RaiseCompletedEvent(commandResult ?? resultCode);
                }
            }
            else
            {
                // A subclass may return true to accept the error. Completion is then raised with
                // the error code, which is not "ok", so WaitForCompletionAsync still throws
                // EvbelioCommandException.
                if (!ProcessErrorResponse(_evbelioConnection, _destination, xmlResponse, resultCode))
                {
                    if (_log.IsWarnEnabled)
                    {
                        _log.Warn($"{_evbelioConnection}: {GetType().Name} execution failed (result-code: {resultCode})");
                    }

                    throw new EvbelioCommandException(this, resultCode, new Exception(resultCode));
                }

                RaiseCompletedEvent(resultCode);
            }
        }

        public async Task WaitForCompletionAsync()
        {
            // Any value other than exactly "ok" throws, including "OK", because the comparison is
            // ordinal.
            var result = await _commandCompletedTaskCompletionSource.Task.ConfigureAwait(false);

            if (result != "ok")
            {
                throw new EvbelioCommandException(this, result, null);
            }
        }

        public async Task WaitForCompletionAsync(CancellationToken cancellationToken)
        {
            string result;
            try
            {
                result = await _commandCompletedTaskCompletionSource.Task.WithCancellationAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Starts StopAsync without waiting and rethrows. For a command with no command-id,
                // StopAsync does nothing, so cancelling only abandons the wait.
                StopAsync().IgnoreTask("WaitForCompletionAsync");
                throw;
            }

            if (result != "ok")
            {
                throw new EvbelioCommandException(this, result, null);
            }
        }

        protected virtual void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
        {
        }

        protected virtual bool ProcessErrorResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse, string resultCode)
        {
            return false;
        }

        protected virtual void PostStop(Exception exc)
        {
        }

        /// <summary>
        /// CallerMemberName supplies the property name for the message. The value is returned
        /// unchanged so a setter can assign it in one expression.
        /// </summary>
        protected T SetWhenNotExecuting<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (IsExecuting)
            {
                throw new InvalidOperationException("Cannot set '" + propertyName + "', when command is already executing.");
            }

            return value;
        }

        public Task StopAsync()
        {
            // Checked outside the lock; when a command-id exists, the first caller creates the
            // stop task and later callers get the same task.
            if (_commandId == null)
            {
                return _completedTask;
            }

            lock (_stopLock)
            {
                if (_stopTask == null)
                {
                    async Task StopAsyncInt()
                    {
                        try
                        {
                            var stopCommand = new StopCommand { CommandId = _commandId.Value };

                            await _evbelioConnection.SendCommandAsync(_destination, stopCommand).ConfigureAwait(false);
                            // PostStopInternal runs whether the send succeeds or fails. The
                            // exception goes to PostStop and is not rethrown, so the stop task
                            // itself never faults.
                            PostStopInternal();
                        }
                        catch (Exception e)
                        {
                            PostStopInternal(e);
                        }
                    }

                    _stopTask = StopAsyncInt();
                }

                return _stopTask;
            }
        }

        private void PostStopInternal(Exception exc = null)
        {
            lock (_sync)
            {
                if (_autoStopCalled)
                {
                    return;
                }

                _autoStopCalled = true;
            }

            if (_commandId != null)
            {
                _evbelioConnection?.UnregisterProgressCallback(_destination, _commandId.Value);
            }

            // Cleared before CleanUp, which releases resources only when no command-id is set.
            _commandId = null;

            CleanUp();
            PostStop(exc);
        }

        /// <summary>
        /// Public, but does nothing while a long-running command-id is still set.
        /// </summary>
        public void CleanUp()
        {
            lock (_sync)
            {
                if (_commandId == null)
                {
                    if (_streams != null)
                    {
                        // Iterates over a copy so that entries removed during disposal, for
                        // example by the Closed handler, cannot break the enumeration.
                        foreach (var evbelioStream in _streams.Values.ToArray())
                        {
                            evbelioStream.Dispose();
                        }

                        _streams = null;
                    }

                    if (_registeredStreams != null)
                    {
                        foreach (var stream in _registeredStreams)
                        {
                            stream.Dispose();
                        }

                        _registeredStreams = null;
                    }

                    IsExecuting = false;
                    _destination = EvbelioAddress.Error;
                }
            }
        }

        protected void RegisterTask(Task task)
        {
            _backgroundTasks.Add(task);
        }

        /// <summary>
        /// Records the stream for CleanUp, combines the caller's throttle with the connection's
        /// throttle for the destination, and wraps the stream in a direct or compressed writer
        /// depending on the compression setting.
        /// </summary>
        protected async Task<OutgoingEvbelioStream> AllocateOutgoingStreamAsync(
            EvbelioConnection evbelioConnection,
            EvbelioAddress destination,
            string ns = null,
            StreamCompression compression = StreamCompression.None,
            int maxChunkSize = 65535,
            int maxNagleDelayInMs = 0,
            int maxNagleSize = 0,
            IThrottle throttle = null)
        {
            var stream = await evbelioConnection.AllocateStreamAsync(destination, ns, compression).ConfigureAwait(false);
            
            OutgoingEvbelioStream outgoingEvbelioStream;

            lock (_sync)
            {
                if (_streams == null)
                {
                    _streams = new Dictionary<int, EvbelioStream>();
                }

                _streams.Add(stream.StreamId, stream);
            }

            throttle = CombinedThrottle.Create(
                throttle,
                evbelioConnection.GetThrottle(destination));

            if (compression == StreamCompression.None)
            {
                outgoingEvbelioStream = new DirectOutgoingEvbelioStream(stream, ns, maxChunkSize, maxNagleDelayInMs, maxNagleSize, false, throttle);
            }
            else
            {
                // Only PerStream with an explicit -1 becomes 50 ms. The parameter defaults to 0,
                // so PerStream with the default keeps 0.
                if (compression == StreamCompression.PerStream && maxNagleDelayInMs == -1)
                {
                    // Default per stream compression
                    maxNagleDelayInMs = 50;
                }

                outgoingEvbelioStream = new CompressedOutgoingEvbelioStream(stream, ns, maxChunkSize, maxNagleDelayInMs, maxNagleSize, compression, throttle);
            }

            // When the underlying stream closes, its wrapper is disposed and the entry removed.
            // The ?. covers the case where CleanUp has already set _streams to null.
            stream.Closed += (s, e) =>
            {
                outgoingEvbelioStream.Dispose();

                lock (_sync)
                {
                    _streams?.Remove(((EvbelioStream)s).StreamId);
                }
            };

            return outgoingEvbelioStream;
        }

        /// <summary>
        /// Incoming streams are kept until CleanUp disposes them; unlike outgoing streams, they are
        /// not removed when they close.
        /// </summary>
        protected IncomingEvbelioStream RegisterIncomingStream(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, int streamNumber)
        {
            var incomingStream = evbelioConnection.RegisterIncomingStream(source, streamNumber);

            lock (_sync)
            {
                if (_registeredStreams == null)
                {
                    _registeredStreams = new List<Stream>();
                }

                _registeredStreams.Add(incomingStream);
            }

            return incomingStream;
        }

        protected void RunSynchronized(Action action)
        {
            // Posts to the configured context unless the caller is already on it. Post is
            // asynchronous, so the action can run after this method returns.
            if (SynchronizationContext != null && SynchronizationContext.Current != SynchronizationContext)
            {
                SynchronizationContext.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        protected void RaiseEvent<T>(EventHandler<T> eventHandler, T args)
        {
            // _isCompleted is checked when the event is queued, not when a posted handler runs.
            if (!_isCompleted)
            {
                RunSynchronized(
                    () => eventHandler?.Invoke(this, args));
            }
        }

        protected virtual void RaiseProgressEvent(int progress, string section)
        {
            RaiseEvent(ProgressChanged, new ProgressEventArgs(progress, section));
        }

        /// <summary>
        /// async void: the caller continues without waiting. The Completed event fires before the
        /// flag is set, so it still passes the guard in RaiseEvent, and TrySetResult keeps a second
        /// completion from failing. A faulted background task fails the completion instead of
        /// escaping.
        /// </summary>
        protected virtual async void RaiseCompletedEvent(string commandResult)
        {
            Exception failure = null;
            try
            {
                await Task.WhenAll(_backgroundTasks).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                failure = e;
            }

            RaiseEvent(CommandCompleted, new CommandStoppedEventArgs(commandResult));
            _isCompleted = true;
            if (failure != null)
            {
                _commandCompletedTaskCompletionSource.TrySetException(failure);
            }
            else
            {
                _commandCompletedTaskCompletionSource.TrySetResult(commandResult);
            }
        }

        /// <summary>
        /// A non-null command result is the server's final report for a long-running command: once
        /// the registered tasks are done, completion is raised, then the callback is unregistered
        /// and the streams are released.
        /// </summary>
        private void OnProgressCallback(int progress, string section, string commandResult)
        {
            if (commandResult == null)
            {
                RaiseProgressEvent(progress, section);
            }
            else
            {
                // Runs on the default scheduler after the background tasks finish, even if some
                // faulted. RaiseCompletedEvent awaits them again and turns any fault into a failed
                // completion.
                Task.WhenAll(_backgroundTasks).ContinueWith(t =>
                {
                    RaiseCompletedEvent(commandResult);
                    // Called after completion is raised; the _autoStopCalled flag keeps this from
                    // repeating the cleanup already done if StopAsync got there first.
                    PostStopInternal();
                }, TaskScheduler.Default).IgnoreTask();
            }
        }
    }
}
