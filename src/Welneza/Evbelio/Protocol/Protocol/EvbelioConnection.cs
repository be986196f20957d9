/*
 * Carries commands and notifications for one network connection, in both directions, and keeps a
 * periodic ping running. Outgoing commands are built as XML and handed to BeginSendCommand; a
 * callback turns the reply into a result, either for a thread blocked on the wait handle or for a
 * TaskCompletionSource. Incoming commands are offered to the ProtocolDispatchers in turn. Handlers
 * that keep running after their reply are tracked until they stop, are stopped by a StopCommand,
 * or are cancelled on disconnect. Two registries work alongside: typed handlers for notifications
 * this side receives, which send a register command to the peer the first time a name is used, and
 * the remote addresses that asked for each notification name, which decide whether an outgoing
 * notification is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Common.Utility.Async;
using Welneza.Common.Utility.Helpers;
using Welneza.Evbelio.Protocol.Commands;
using Welneza.Evbelio.Protocol.Network;
using Welneza.Evbelio.Protocol.Notifications;
using Welneza.Evbelio.Protocol.ProtocolHandlers;
using Welneza.Evbelio.Protocol.Utility;
using Welneza.Rpc.Logging;

// ReSharper disable PublicConstructorInAbstractClass

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Each of the four dictionaries below is guarded by locking on the dictionary object itself,
    /// and no await appears inside those locks, as C# does not allow it.
    /// </summary>
    public class EvbelioConnection : BaseEvbelioConnection
    {
        /// <summary>
        /// One logger is shared by every instance, so messages carry this connection's ToString,
        /// Address or RemoteAddress to tell instances apart.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Notification name to the remote addresses that declared interest through
        /// RegisterNotification. The private SendNotificationAsync reads it to decide whether a
        /// notification that needs registration goes out. A name is removed once its list becomes
        /// empty.
        /// </summary>
        private readonly IDictionary<string, IList<EvbelioAddress>> _notificationRegistrations = new Dictionary<string, IList<EvbelioAddress>>();
        /// <summary>
        /// Token source of the ping loop that is running now. ResetPingTimerAsync cancels and
        /// replaces it, and it is null while no loop runs.
        /// </summary>
        private CancellationTokenSource _pingCancellationTokenSource;
        private TimeSpan _pingInterval;

        /// <summary>
        /// Long-running commands served here for remote callers, keyed by the id returned to them
        /// in the response's "command-id". Entries leave through StopCommandAsync or through the
        /// handler's Stopped event.
        /// </summary>
        private readonly IDictionary<Guid, LongRunningCommand> _activeCommands = new Dictionary<Guid, LongRunningCommand>();
        /// <summary>
        /// Incoming notification name, then notification type, then the handler delegates for that
        /// type. Dictionary.Add in both levels throws on a duplicate key, so entries are added only
        /// after a TryGetValue miss.
        /// </summary>
        private readonly NotificationHandlers _notificationHandlers = new NotificationHandlers();

        /// <summary>
        /// Dispatchers are asked in list order. For a command, the first handler that reports
        /// IsHandled wins. For a notification, every returned handler runs.
        /// </summary>
        public IList<IProtocolDispatcher> ProtocolDispatchers { get; set; } = new List<IProtocolDispatcher> { new DefaultProtocolDispatcher() };

        public DateTime CreationTimestampUtc { get; } = DateTime.UtcNow;

        /// <summary>
        /// GetThrottle hands out this single instance for every destination unless a subclass
        /// overrides it.
        /// </summary>
        public IThrottle StreamThrottle { get; set; } = new Throttle();

        public EvbelioConnection(INetworkConnection networkConnection)
            : base(networkConnection)
        {
        }

        /// <summary>
        /// Interval of ping message. If value is &lt;= 0, pings are disabled.
        /// </summary>
        public TimeSpan PingInterval
        {
            get => _pingInterval;
            set
            {
                // Only a changed value restarts the ping loop, so assigning the current interval
                // again leaves the running wait alone.
                if (_pingInterval != value)
                {
                    _pingInterval = value;
                    // The task returned here stays pending for as long as the ping loop runs, so
                    // it is dropped instead of awaited.
                    ResetPingTimerAsync().IgnoreTask();  // start persistent timer if needed
                }
            }
        }

        /// <summary>
        /// Virtual so that a subclass can give each destination its own throttle.
        /// </summary>
        public virtual IThrottle GetThrottle(EvbelioAddress destination)
        {
            return StreamThrottle; //  for now, the same throttle for all destinations
        }

        /// <summary>
        /// Send a Evbelio command through the connection.
        /// </summary>
        /// <remarks>This method is synchronous, so it can re-throw exceptions thrown by the Evbelio party.</remarks>
        /// <typeparam name="T">See the type constraint.</typeparam>
        /// <param name="destination">The target address the command should route to.</param>
        /// <param name="command">The command to send, must be instantiated and its public properties may be set. The same object will be retunred if successful.</param>
        /// <returns>Returns the responded command. It's the same object as <paramref name="command">command</paramref>.</returns>
        /// <exception cref="System.ArgumentNullException">if <paramref name="command">command</paramref> is null.</exception>
        /// <exception cref="System.OperationCanceledException">if the command is cancelled.</exception>
        /// <exception cref="Exception">Anything that might be thrown by Evbelio party.</exception>
        public T SendCommand<T>(EvbelioAddress destination, T command)
            where T : BasePortalCommand
        {
            // The check comes before the try block, so CleanUp is not called on a null command.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            try
            {
                // Blocks the calling thread until the XML is built. An exception thrown while
                // building arrives wrapped in AggregateException from Task.Result, and the finally
                // block still runs CleanUp.
                var xmlCommand = command.CreateCommandAsync(this, destination).Result;

                // The callback writes the outcome here, and this thread reads it once WaitOne
                // returns. Null means the response was processed without error.
                Exception responseException = null;

                using (var ctx = new LogContext())
                using (var dep = ctx.StartDependency(DependencyLoglevel, "Evbelio", $"CMD:{xmlCommand.Name}", xmlCommand.OuterXml, destination.ToString()))
                {
                    dep.AddProperty("Source", Address);
                    dep.AddProperty("Destination", destination);
                    // A command whose Timeout is null uses DefaultCommandTimeout. The callback
                    // runs EndSendCommand, and this thread blocks on the AsyncWaitHandle until the
                    // send completes.
                    BeginSendCommand(destination, xmlCommand, command.Timeout ?? DefaultCommandTimeout,
                        ar =>
                        {
                            try
                            {
                                // EndSendCommand returns the response or throws. ProcessResponse
                                // can throw as well, and both cases land in responseException.
                                var response = EndSendCommand(ar);
                                command.ProcessResponse(response);
                                responseException = null;
                            }
                            catch (Exception ex)
                            {
                                responseException = ex;
                            }
                        }, null).AsyncWaitHandle.WaitOne();

                    // A cancellation is logged as "cancelled" and surfaces as a new
                    // OperationCanceledException instead of the captured one.
                    if (responseException is OperationCanceledException)
                    {
                        //  this happens when OnDisconnectedAsync is called 
                        dep.Fail("cancelled");
                        throw new OperationCanceledException();
                    }

                    if (responseException != null)
                    {
                        dep.Fail();
                        // Rethrowing the captured object from this thread gives it a stack trace
                        // that starts here.
                        throw responseException;
                    }

                    dep.Success();

                    return command;
                }
            }
            finally
            {
                // Runs on every exit from the try block: success, failure, cancellation, or an
                // exception while building the XML.
                command.CleanUp();
            }
        }

        // ReSharper disable once MethodOverloadWithOptionalParameter
        /// <summary>
        /// Send a Evbelio command through the connection.
        /// </summary>
        /// <typeparam name="T">See the type constraint.</typeparam>
        /// <param name="destination">The target address the command should route to.</param>
        /// <param name="command">The command to send, must be instantiated and its public properties may be set. The same object will be retunred if successful.</param>
        /// <param name="cancellationToken">The cancellation token. You may use <see cref="System.Threading.CancellationTokenSource"/>.Cancel() to stop the command. OperationCanceledException will be thrown in this case. Also if the connection goes down in parallel, OperationCanceledException might be thrown.</param>
        /// <returns>Returns the responded command. It's the same object as <paramref name="command">command</paramref>.</returns>
        /// <exception cref="System.ArgumentNullException">if <paramref name="command">command</paramref> is null.</exception>
        /// <exception cref="System.OperationCanceledException">if the command is cancelled by <paramref name="cancellationToken">cancellationToken</paramref>.</exception>
        /// <exception cref="Exception">Anything that might be thrown by Evbelio party.</exception>
        public async Task<T> SendCommandAsync<T>(EvbelioAddress destination, T command, CancellationToken cancellationToken = default(CancellationToken))
            where T : BasePortalCommand
        {
            // The check comes before the try block, so the outer catch does not call CleanUp for a
            // null command.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            try
            {
                // Awaited, so an exception from building the command propagates unwrapped and
                // reaches the outer catch, which calls CleanUp.
                var xmlCommand = await command.CreateCommandAsync(this, destination).ConfigureAwait(false);

                // The caller resumes off the connection's receive path.
                var taskCompletionSource = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

                using (var logContext = new LogContext())
                using (var logDependency = logContext.StartDependency(DependencyLoglevel, "Evbelio", $"CMD:{xmlCommand.Name}", xmlCommand.OuterXml, destination.ToString()))
                {
                    // Source and destination are attached to the dependency before the send, so a
                    // failure record carries them as well.
                    logDependency.AddProperty("Source", Address);
                    logDependency.AddProperty("Destination", destination);
                    try
                    {
                        // The callback owns CleanUp on every path that reaches it, before the caller
                        // resumes. The outer catch also calls CleanUp if creation, logging or the
                        // send throws, so CleanUp can run twice when the awaited task faults.
                        var ar = (AsyncResult)BeginSendCommand(destination, xmlCommand, command.Timeout ?? DefaultCommandTimeout, asyncResult =>
                        {
                            // Any exception from EndSendCommand or ProcessResponse is routed into
                            // the task, so the awaiting caller sees it rethrown at the await.
                            try
                            {
                                var response = EndSendCommand(asyncResult);
                                command.ProcessResponse(response);
                                command.CleanUp();
                                taskCompletionSource.SetResult(command);
                            }
                            catch (Exception ex)
                            {
                                command.CleanUp();
                                taskCompletionSource.SetException(ex);
                            }
                        }, null);

                        // When the token fires, ar.Cancel() is asked to end the pending send.
                        // Disposing the registration detaches it once the task completes.
                        using (cancellationToken.Register(() => ar.Cancel()))
                        {
                            // The await rethrows the exception set by the callback.
                            // OperationCanceledException is one of these, from the token or from a
                            // disconnect.
                            var response = await taskCompletionSource.Task.ConfigureAwait(false);

                            logDependency.Success();

                            return response;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        //  this happens when OnDisconnectedAsync is called 
                        logDependency.Fail();
                        throw;
                    }
                    catch
                    {
                        // Both catch blocks mark the dependency failed and rethrow. The outer
                        // catch then calls CleanUp as well.
                        logDependency.Fail();
                        throw;
                    }
                }
            }
            catch
            {
                command.CleanUp();
                throw;
            }
        }

        /// <summary>
        /// Pending long-running commands and progress callbacks are cancelled before the ping loop
        /// is stopped and the base disconnect logic runs.
        /// </summary>
        protected override async Task OnDisconnectedAsync()
        {
            // With no source argument, CancelCommandsAsync stops every served long-running command
            // and reports "canceled" to every registered progress callback.
            await CancelCommandsAsync().ConfigureAwait(false);
            // This cancels the current loop's delay. If IsConnected is already false, a newly
            // started loop exits before its first wait.
            ResetPingTimerAsync().IgnoreTask();
            await base.OnDisconnectedAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Cancels any running ping loop before starting a new one, so at most one loop stays live
        /// per connection. Setting PingInterval restarts the loop; an interval of zero or less, or
        /// a disconnected connection, leaves no loop running.
        /// </summary>
        private async Task ResetPingTimerAsync()
        {
            // Cancelling the old source makes that loop's Task.Delay throw TaskCanceledException,
            // which ends the old loop.
            _pingCancellationTokenSource?.Cancel();
            _pingCancellationTokenSource = null;

            if (PingInterval.TotalMilliseconds > 0)
            {
                // The loop tests its own local source, so a later reset that replaces the field
                // does not change which token this loop watches.
                var pingCancellationTokenSource = new CancellationTokenSource();
                _pingCancellationTokenSource = pingCancellationTokenSource;
                while (!pingCancellationTokenSource.IsCancellationRequested && IsConnected)
                {
                    try
                    {
                        // Until something has been received, the loop waits one full interval
                        // before each ping.
                        var remainingTimeToGo = PingInterval;
                        if (Connection.LastReceivedTimeStampUtc.HasValue)
                        {
                            // Incoming traffic postpones the ping. With a 30 s interval and the
                            // last receive 10 s ago, the wait is 20 s. If the last receive was 40
                            // s ago, the wait is -10 s, so the delay is skipped and a ping goes
                            // out at once.
                            remainingTimeToGo = (Connection.LastReceivedTimeStampUtc.Value + PingInterval) - DateTime.UtcNow;
                        }

                        if (remainingTimeToGo.TotalMilliseconds > 0)
                        {
                            // A cancelled delay ends the loop. A failed ping below is logged and
                            // the loop keeps going while it is neither cancelled nor disconnected.
                            await Task.Delay(remainingTimeToGo, pingCancellationTokenSource.Token).ConfigureAwait(false);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Only the delay's cancellation ends the loop. A disconnect ends it at the
                        // next check of the while condition.
                        break;
                    }

                    try
                    {
                        // The ping goes to DontRoute with no cancellation token, so it finishes
                        // only by response, timeout or disconnect.
                        await SendCommandAsync(EvbelioAddress.DontRoute, new PingCommand()).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        if (_log.IsWarnEnabled)
                        {
                            // A ping that fails or is cancelled is only logged, and the while
                            // condition then decides whether to go on.
                            _log.Warn($"{this} - Ping failed (ignored)", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Handled for a StopCommand. Otherwise it returns the first dispatcher response
        /// that is handled, or Unhandled. A handled long-running command with result "ok" is either
        /// tracked under a new id or answered directly with its result.
        /// </summary>
        protected override async Task<CommandResponse> OnCommandReceivedAsync(int blockNumber, EvbelioAddress source, EvbelioAddress destination, string evbelioNamespace, XmlElement xmlCommand, XmlElement xmlResponse)
        {
            // A StopCommand is answered here before any dispatcher sees it. A missing id falls
            // back to Guid.Empty, which no tracked entry has, because ids come from Guid.NewGuid.
            if (xmlCommand.Name == "StopCommand")
            {
                var commandId = EvbelioCommandHelper.GetGuidFromNode(xmlCommand, "command-id", Guid.Empty);
                await StopCommandAsync(commandId, xmlResponse).ConfigureAwait(false);
                return CommandResponse.Handled;
            }

            // Handlers are fetched lazily, one per dispatcher for this namespace and name, with
            // nulls skipped. A handler that does not handle the command is disposed, and the next
            // one is tried.
            foreach (var commandHandler in ProtocolDispatchers.Select(disp => disp.GetCommandHandler(evbelioNamespace, xmlCommand.Name)).Where(ch => ch != null))
            {
                var response = await commandHandler.HandleXmlCommandAsync(xmlCommand, xmlResponse, this, source).ConfigureAwait(false);
                if (response.IsHandled)
                {
                    // Only an "ok" result can start tracking. Any other result disposes the
                    // handler at once, even though it handled the command.
                    if (EvbelioCommandHelper.GetStringFromNode(xmlResponse, "result", null) == "ok")
                    {
                        if (commandHandler is IProtocolLongRunningCommandHandler longRunningCommandHandler)
                        {
                            // A null Result means the handler is still working, so it is tracked
                            // under a new id. A non-null Result means it finished during the call,
                            // and the result goes straight into the response as "command-result".
                            if (longRunningCommandHandler.Result == null)
                            {
                                // a long-running command is ongoing
                                var commandId = Guid.NewGuid();

                                // finish cleanup in an event
                                var longRunningCommand = new LongRunningCommand { Command = longRunningCommandHandler, Source = source };
                                // The entry is added and the events are wired under one lock. A
                                // Stopped event raised meanwhile on another thread waits for the
                                // lock and then finds the entry to remove.
                                lock (_activeCommands)
                                {
                                    _activeCommands.Add(commandId, longRunningCommand);

                                    var progressHandler = longRunningCommandHandler as IProtocolLongRunningWithProgressCommandHandler;
                                    if (progressHandler != null)
                                    {
                                        // LongRunningCommand is a struct, so the copy already
                                        // added to _activeCommands keeps null handler fields. The
                                        // handlers are stored on this captured local, and the
                                        // Stopped handler reads them from here. Each progress
                                        // change becomes a ProgressNotification to the caller,
                                        // sent fire-and-forget.
                                        progressHandler.ProgressChanged += longRunningCommand.ProgressEventHandler = (s, evt) =>
                                        {
                                            // return notification with progress info, until canceled
                                            SendProgressNotificationAsync(new ProgressNotification
                                            {
                                                CommandId = commandId,
                                                Progress = evt.Progress,
                                                Section = evt.Section
                                            }).IgnoreTask();
                                        };
                                    }

                                    // On stop: a final notification carrying the result is sent if
                                    // the connection is still up, both handlers are detached, the
                                    // entry is removed, and the command handler is disposed. If
                                    // StopCommandAsync already removed the entry, the Remove call
                                    // does nothing.
                                    longRunningCommand.Command.Stopped += longRunningCommand.StoppedEventHandler = (s, evt) =>
                                    {
                                        // send a progress notification if the client is still connected
                                        if (Connection.IsConnected)
                                        {
                                            SendProgressNotificationAsync(new ProgressNotification
                                            {
                                                CommandId = commandId,
                                                CommandResult = evt.Result
                                            }).IgnoreTask();
                                        }
                                        longRunningCommand.Command.Stopped -= longRunningCommand.StoppedEventHandler;
                                        if (progressHandler != null)
                                        {
                                            progressHandler.ProgressChanged -= longRunningCommand.ProgressEventHandler;
                                        }

                                        lock (_activeCommands)
                                        {
                                            _activeCommands.Remove(commandId);
                                        }
                                        (commandHandler as IDisposable)?.Dispose();
                                    };
                                }
                                // The caller sends this id back in a StopCommand, and every
                                // progress notification carries it as CommandId.
                                EvbelioCommandHelper.AddAttribute(xmlResponse, "command-id", commandId);
                            }
                            else
                            {
                                // pretty quick long-running command
                                EvbelioCommandHelper.AddAttribute(xmlResponse, "command-result", longRunningCommandHandler.Result);
                            }
                        }
                        else
                        {
                            (commandHandler as IDisposable)?.Dispose();
                        }
                    }
                    else
                    {
                        (commandHandler as IDisposable)?.Dispose();
                    }
                    // A tracked long-running handler is not disposed here. Its Stopped handler or
                    // CancelCommandsAsync does that later.
                    return response;
                }
                (commandHandler as IDisposable)?.Dispose();
            }

            // Reached when the dispatcher list is empty or no handler reports IsHandled.
            return CommandResponse.Unhandled;

            // Every exception from sending is swallowed, so the tasks discarded by the event
            // handlers complete without fault.
            async Task SendProgressNotificationAsync(ProgressNotification notification)
            {
                try
                {
                    await SendNotificationAsync(source, notification).ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes the entry under the lock, then awaits StopAsync outside it, as C# does not allow
        /// await inside a lock. An unknown id is still answered "ok" and only logged, so repeated
        /// stop requests succeed. An exception from StopAsync propagates to OnCommandReceivedAsync.
        /// </summary>
        private async Task StopCommandAsync(Guid commandId, XmlElement xmlResponse)
        {
            using (var logContext = new LogContext())
            {
                LongRunningCommand command;
                lock (_activeCommands)
                {
                    if (!_activeCommands.TryGetValue(commandId, out command))
                    {
                        logContext.Trace(LogLevel.Warning, $"Command {commandId:N} is requested to stop, but is not active.");
                        EvbelioCommandHelper.SetResult(xmlResponse, "ok");
                        return;
                    }
                    _activeCommands.Remove(commandId);
                }
                logContext.Trace(LogLevel.Verbose, $"Stopping command {commandId:N}.");
                await command.Command.StopAsync().ConfigureAwait(false);
                EvbelioCommandHelper.SetResult(xmlResponse, "ok");
            }
        }

        /// <summary>
        /// Notification type to its handlers for one name. The list keeps registration order and
        /// can hold the same delegate more than once, because registration does not check for
        /// duplicates.
        /// </summary>
        private class TypedNotificationHandlers : Dictionary<Type, IList<NotificationHandlerAsync>>
        {
            // throws exception if duplicates occur
        }

        private class NotificationHandlers : Dictionary<string, TypedNotificationHandlers>
        {
            // throws exception if overwriting occurs
        }

        /// <summary>
        /// Typed handlers run first, each with a notification object built from the XML. Protocol
        /// handlers from the dispatchers run next. The result is true if any handler of either kind
        /// returned true, and every handler runs even after one has returned true.
        /// </summary>
        protected override async Task<bool> OnNotificationReceivedAsync(int blockNumber, EvbelioAddress source, EvbelioAddress destination, string evbelioNamespace, XmlElement xmlNotification)
        {
            // get typed notification handlers, if any
            var notificationName = xmlNotification.Name;
            KeyValuePair<Type, IList<NotificationHandlerAsync>>[] typedNotificationHandlers = null;
            lock (_notificationHandlers)
            {
                // The inner dictionary is copied under the lock, so a concurrent register or
                // unregister of a type for this name does not break the enumeration below.
                if (_notificationHandlers.TryGetValue(notificationName, out var handlers))
                {
                    typedNotificationHandlers = handlers.ToArray();
                }
            }

            var notificationHandled = false;

            if (typedNotificationHandlers != null)
            {
                foreach (var typedHandlerKvp in typedNotificationHandlers)
                {
                    var type = typedHandlerKvp.Key;
                    var notificationHandlers = typedHandlerKvp.Value;

                    // ReSharper disable once SuspiciousTypeConversion.Global
                    IPortalNotification postedNotification;
                    try
                    {
                        // A fresh instance is built for each registered type, so handlers of
                        // different types never share one object. A type that fails to build is
                        // logged, its handlers are skipped, and the other types still run.
                        var constructor = type.GetConstructor(Type.EmptyTypes);
                        if (constructor == null)
                        {
                            throw new InvalidOperationException($"Type '{type}' doesn't have a default constructor.");
                        }
                        postedNotification = constructor.Invoke(Array.Empty<object>()) as IPortalNotification;
                        if (postedNotification == null)
                        {
                            throw new InvalidOperationException($"Type '{type}' doesn't implement IPortalNotification.");
                        }
                        postedNotification.InitializeNotification(xmlNotification);
                    }
                    catch (Exception ex) 
                    {
                        if (_log.IsErrorEnabled)
                        {
                            _log.Error($"{this} - Exception while creating notification '{notificationName}' (via type: {type.FullName}).", ex);
                        }
                        postedNotification = null;
                    }

                    if (postedNotification != null)
                    {
                        IList<NotificationHandlerAsync> typedHandlersCopy;
                        lock (_notificationHandlers)
                        {
                            // The handler list is copied under the lock because it can change
                            // while the awaits below run. Each handler is awaited in turn, and an
                            // exception is logged without stopping the handlers after it.
                            typedHandlersCopy = notificationHandlers.ToArray();
                        }
                        foreach (var notificationHandler in typedHandlersCopy)
                        {
                            try
                            {
                                if (await notificationHandler(this, source, destination, postedNotification).ConfigureAwait(false))
                                {
                                    notificationHandled = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (_log.IsErrorEnabled)
                                {
                                    _log.Error($"{this} - Exception while handling notification '{notificationName}' (handler: {notificationHandler}).", ex);
                                }
                            }
                        }
                    }
                }
            }

            // A protocol handler that several dispatchers hold, such as the progress handler, runs
            // once.
            var protocolHandlerTypes = new HashSet<Type>();
            // The list is built before the first await, so the dispatchers are queried once, up
            // front.
            foreach (var protocolNotificationHandler in ProtocolDispatchers.Select(disp => disp.GetNotificationHandler(evbelioNamespace, xmlNotification.Name)).Where(h => h != null).ToList())
            {
                var handlerType = protocolNotificationHandler.GetType();
                // Only types marked with ProtocolAttribute are deduplicated: HashSet.Add returns
                // false for a type seen before. Handlers of other types run once for each
                // dispatcher that returns them.
                if (handlerType.IsDefined(typeof(ProtocolAttribute), false) && !protocolHandlerTypes.Add(handlerType))
                {
                    continue;
                }

                if (await protocolNotificationHandler.HandleNotificationAsync(xmlNotification, source, this).ConfigureAwait(false))
                {
                    notificationHandled = true;
                }
            }

            return notificationHandled;
        }

        /// <summary>
        /// Register typed notifications
        /// </summary>
        /// <remarks>When at least one notification has been registered for <paramref name="destination"/> the first time, the register notification command
        /// is sent to the portal server.</remarks>
        /// <param name="destination">The destination address. This is normally <see cref="EvbelioAddress.PortalServer">EvbelioAddress.PortalServer</see> but might be any address that could send typed notifications.</param>
        /// <param name="handlers">The mapping of notification type to handler delegate to register.</param>
        public async Task RegisterNotificationsAsync(EvbelioAddress destination, IDictionary<Type, NotificationHandlerAsync> handlers)
        {
            // Collects only names that had no entry before this call. Only these go into
            // RegisterNotificationCommand. For example, a type declaring names A and B, where A
            // already has handlers, sends just B.
            var newNotifications = new List<string>();
            lock (_notificationHandlers)
            {
                foreach (var kvp in handlers)
                {
                    var notificationType = kvp.Key;
                    var handlerAsync = kvp.Value;
                    // GetNotificationNames throws ArgumentException for a type that does not
                    // qualify, and that exception leaves this method.
                    foreach (var notificationName in GetNotificationNames(notificationType))
                    {
                        if (!_notificationHandlers.TryGetValue(notificationName, out var typedHandlers))
                        {
                            typedHandlers = new TypedNotificationHandlers();
                            _notificationHandlers.Add(notificationName, typedHandlers);
                            newNotifications.Add(notificationName);
                        }
                        if (!typedHandlers.TryGetValue(notificationType, out var notificationHandlers))
                        {
                            notificationHandlers = new List<NotificationHandlerAsync>();
                            typedHandlers.Add(notificationType,notificationHandlers);
                        }
                        // The handler is appended without a duplicate check, so registering the
                        // same delegate twice means it runs twice per notification.
                        notificationHandlers.Add(handlerAsync);
                    }
                }
            }

            // When every name was already present, nothing is sent to the remote side.
            if (newNotifications.Any())
            {   // send the register command to the server
                try
                {
                    var command = new RegisterNotificationCommand {Notifications = newNotifications};
                    await SendCommandAsync(destination, command).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.Error("Registration of notifications '" + string.Join(",", newNotifications.ToArray()) + "' failed. All registrations are rolled back.", ex);
                    }
                    // The rollback removes one occurrence of each handler given here. Names that
                    // still have other types or handlers keep their entries.
                    InternalUnregisterNotifications(handlers);
                    throw;
                }
            }
        }

        /// <summary>
        /// Unregister typed notifications.
        /// </summary>
        /// <param name="destination">The destination address. See <see cref="RegisterNotificationsAsync(EvbelioAddress, IDictionary&lt;Type, NotificationHandlerAsync&gt;)">RegisterAsync</see></param>
        /// <param name="handlers">The mapping of notification types and handlers to unregister.</param>
        public async Task UnregisterNotificationsAsync(EvbelioAddress destination, IDictionary<Type, NotificationHandlerAsync> handlers)
        {
            // Local handlers are removed first. Only names left with no type at all are sent in
            // UnregisterNotificationCommand.
            var obsoleteNotifications = InternalUnregisterNotifications(handlers);

            if (obsoleteNotifications.Any() && Connection != null)
            {
                try
                {
                    var command = new UnregisterNotificationCommand {Notifications = obsoleteNotifications};
                    // A failure is logged and swallowed, because the local handlers are already
                    // gone and cannot be restored here.
                    await SendCommandAsync(destination, command).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.Error("Unregistration of notifications '" + string.Join(",", obsoleteNotifications.ToArray()) + "' failed. Notifications will still arrive, but won't be dispatched anymore.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Single-type form of RegisterNotificationsAsync.
        /// </summary>
        public Task RegisterNotificationAsync(EvbelioAddress destination, Type notificationType, NotificationHandlerAsync handlerAsync)
        {
            return RegisterNotificationsAsync(destination, new Dictionary<Type, NotificationHandlerAsync> { { notificationType, handlerAsync } });
        }

        /// <summary>
        /// Single-type form of UnregisterNotificationsAsync.
        /// </summary>
        public Task UnregisterForNotificationAsync(EvbelioAddress destination, Type notificationType, NotificationHandlerAsync handlerAsync)
        {
            return UnregisterNotificationsAsync(destination, new Dictionary<Type, NotificationHandlerAsync> { { notificationType, handlerAsync } });
        }

        /// <summary>
        /// Must be used by received command handlers to declare interest of specific notifications.
        /// </summary>
        /// <param name="name">Name of notification</param>
        /// <param name="source">Address of intereseted node</param>
        public void RegisterNotification(string name, EvbelioAddress source)
        {
            // Each address appears at most once per name. A repeat is ignored with a warning, so
            // one UnregisterNotification call removes the interest completely.
            lock (_notificationRegistrations)
            {
                if (!_notificationRegistrations.TryGetValue(name, out var list))
                {
                    list = new List<EvbelioAddress>();
                    _notificationRegistrations.Add(name, list);
                }
                if (!list.Contains(source))
                {
                    list.Add(source);
                }
                else
                {
                    if (_log.IsWarnEnabled)
                    {
                        _log.Warn($"Notification '{name}' for address {source} is registered multiple times.");
                    }
                }
            }
        }

        /// <summary>
        /// Must be used by received command handlers to declare no interest of specific notifications.
        /// </summary>
        /// <param name="name">Name of notification</param>
        /// <param name="source">Address of intereseted node</param>
        public void UnregisterNotification(string name, EvbelioAddress source)
        {
            // Stays false when the name is unknown or the address is not in its list, and both
            // cases produce the same warning.
            var found = false;

            lock (_notificationRegistrations)
            {
                if (_notificationRegistrations.TryGetValue(name, out var list))
                {
                    found = list.Remove(source);
                    // Removing an emptied list means the private SendNotificationAsync later finds
                    // no entry for the name.
                    if (!list.Any())
                    {
                        _notificationRegistrations.Remove(name);
                    }
                }
            }

            if (!found)
            {
                if (_log.IsWarnEnabled)
                {
                    _log.Warn($"Notification '{name}' for address {source} wasn't registered.");
                }
            }
        }

        /// <summary>
        /// A type with any NotificationAttribute whose RequireRegistration is false, inherited ones
        /// included, is sent regardless of registrations. Every other type needs a matching
        /// registration.
        /// </summary>
        public async Task SendNotificationAsync(EvbelioAddress destination, IPortalNotification notification, Func<bool> condition = null)
        {
            var xmlNotification = notification.CreateNotification();
            var isDefaultNotification = notification.GetType().GetAttributes<NotificationAttribute>(inherit: true)
                .Any(na => !na.RequireRegistration);
            await SendNotificationAsync(destination, xmlNotification, alwaysSend: isDefaultNotification, condition: condition).ConfigureAwait(false);
        }

        /// <summary>
        /// Decides whether to send and then hands off to the base class. Without alwaysSend, the
        /// name must have a registration entry. Broadcast and DontRoute then pass, while any other
        /// destination must be in the list. A name with no entry is dropped without a log. The
        /// condition runs only when the notification would otherwise go out.
        /// </summary>
        private async Task SendNotificationAsync(EvbelioAddress destination, XmlElement xmlNotification, bool alwaysSend, Func<bool> condition = null)
        {
            var notificationName = xmlNotification.Name;
            var send = alwaysSend;
            if (!send)
            {
                lock (_notificationRegistrations)
                {
                    if (_notificationRegistrations.TryGetValue(notificationName, out var list))
                    {
                        // Example: name N registered only by address X. Sending to Broadcast
                        // passes, sending to X passes, and sending to Y is dropped.
                        send = (destination == EvbelioAddress.Broadcast) ||
                               (destination == EvbelioAddress.DontRoute) ||
                               list.Contains(destination);
                    }
                }
            }

            if (send && condition != null && !condition.Invoke())
            {
                send = false;
            }

            if (send)
            {
                await base.SendNotificationAsync(destination, xmlNotification).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes one occurrence of each given handler. Empty handler lists and empty type maps
        /// are pruned, and a name is reported only when its last type is removed.
        /// </summary>
        private IList<string> InternalUnregisterNotifications(IEnumerable<KeyValuePair<Type, NotificationHandlerAsync>> handlers)
        {
            var obsoleteNotifications = new List<string>();
            lock (_notificationHandlers)
            {
                foreach (var kvp in handlers)
                {
                    var notificationType = kvp.Key;
                    var handlerAsync = kvp.Value;
                    foreach (var notificationName in GetNotificationNames(notificationType))
                    {
                        // The chain stops at the first false. If the handler is missing, or others
                        // remain for the type, nothing further changes.
                        if (_notificationHandlers.TryGetValue(notificationName, out var typedHandlers)
                            && typedHandlers.TryGetValue(notificationType, out var notificationHandlers)
                            && notificationHandlers.Remove(handlerAsync)
                            && !notificationHandlers.Any())
                        {
                            typedHandlers.Remove(notificationType);
                            if (!typedHandlers.Any())
                            {
                                _notificationHandlers.Remove(notificationName);
                                obsoleteNotifications.Add(notificationName);
                            }
                        }
                    }
                }
            }
            return obsoleteNotifications;
        }

        /// <summary>
        /// A type qualifies when it implements IPortalNotification, has a public parameterless
        /// constructor, and declares at least one NotificationAttribute on itself. Inherited
        /// attributes are not counted here. Each attribute contributes one notification name.
        /// </summary>
        private static IEnumerable<string> GetNotificationNames(Type notificationType)
        {
            if (!notificationType.GetInterfaces().Contains(typeof(IPortalNotification)))
            {
                throw new ArgumentException("Type '" + notificationType.FullName + "' should implement interface IPortalNotification.", nameof(notificationType));
            }

            if (notificationType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new ArgumentException("Type '" + notificationType.FullName + "' doesn't implement the default constructor.", nameof(notificationType));
            }

            var notificationAttributes = notificationType.GetAttributes<NotificationAttribute>(inherit: false);
            if (notificationAttributes == null || !notificationAttributes.Any())
            {
                throw new ArgumentException("Type '" + notificationType.FullName + "' doesn't have the Notification attribute.", nameof(notificationType));
            }
            // The Select is lazy and runs when the caller enumerates it, inside the caller's lock.
            return notificationAttributes.Select(na => na.Notification);
        }

        /// <summary>
        /// Key for progress callbacks: one command sent to one remote address. Equality compares
        /// both the address and the id. ToString gives "address:#id", with the id as 32 hex digits.
        /// </summary>
        private struct AddressedCommand
        {
            public AddressedCommand(EvbelioAddress evbelioAddress, Guid commandId)
            {
                Address = evbelioAddress;
                CommandId = commandId;
            }
            public EvbelioAddress Address { get; }
            public Guid CommandId { get; }
            public override string ToString() => $"{Address}:#{CommandId:N}";
            public override int GetHashCode() => Address.GetHashCode() ^ CommandId.GetHashCode();
            public override bool Equals(object obj)
            {
                if (!(obj is AddressedCommand))
                {
                    return false;
                }
                var other = (AddressedCommand)obj;
                return Address.Equals(other.Address) && CommandId == other.CommandId;
            }
        }

        /// <summary>
        /// A mutable struct, so every copy read from _activeCommands is separate and writes to a
        /// copy do not reach the stored value.
        /// </summary>
        private struct LongRunningCommand
        {
            public IProtocolLongRunningCommandHandler Command;
            public EvbelioAddress Source;
            public EventHandler<CommandStoppedEventArgs> StoppedEventHandler;
            public EventHandler<ProgressEventArgs> ProgressEventHandler;
        }

        /// <summary>
        /// Progress callbacks for commands this side sent to other nodes, keyed by remote address
        /// and the command id the remote side returned.
        /// </summary>
        private readonly Dictionary<AddressedCommand, CommandProgressDelegate> _progressCallbacks = new Dictionary<AddressedCommand, CommandProgressDelegate>();

        public void RegisterProgressCallback(EvbelioAddress evbelioAddress, Guid commandId, CommandProgressDelegate progressCallback)
        {
            lock (_progressCallbacks)
            {
                var key = new AddressedCommand(evbelioAddress, commandId);
                // Dictionary.Add throws on a duplicate key, so registering a second callback for
                // the same address and id fails.
                _progressCallbacks.Add(key, progressCallback);
            }
        }

        public void UnregisterProgressCallback(EvbelioAddress evbelioAddress, Guid commandId)
        {
            lock (_progressCallbacks)
            {
                var key = new AddressedCommand(evbelioAddress, commandId);
                // Removing a key that is not present does nothing.
                _progressCallbacks.Remove(key);
            }
        }

        /// <remarks>**Has not to be called externally**</remarks>>
        internal Task<bool> OnProgressNotificationAsync(EvbelioAddress source, ProgressNotification progressNotification)
        {
            // An unknown address and id pair is ignored but still reported as handled. A non-empty
            // CommandResult marks the final notification: the callback is unregistered before it
            // is invoked, so later notifications for that id are ignored.
            CommandProgressDelegate del;
            AddressedCommand key;
            lock (_progressCallbacks)
            {
                key = new AddressedCommand(source, progressNotification.CommandId);
                if (!_progressCallbacks.TryGetValue(key, out del))
                {
                    return Task.FromResult(true);
                }
            }
            if (!string.IsNullOrEmpty(progressNotification.CommandResult))
            {
                UnregisterProgressCallback(source, progressNotification.CommandId);
            }
            // Invoked outside the lock. An exception from the callback propagates to the caller of
            // this method.
            del(progressNotification.Progress, progressNotification.Section, progressNotification.CommandResult);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Works in two halves. First it stops the served long-running commands, all of them or
        /// only those from source. Then it removes the progress callbacks for commands sent to
        /// other nodes and tells each one "canceled". This method does not remove served commands
        /// from _activeCommands.
        /// </summary>
        public async Task CancelCommandsAsync(EvbelioAddress? source = null)
        {
            LongRunningCommand[] activeCommands;
            lock (_activeCommands)
            {
                // A null source selects every entry. Otherwise only commands whose caller address
                // equals source are selected.
                var activeCommandsQuery = source == null ? _activeCommands : _activeCommands.Where(ac => ac.Value.Source == source.Value);
                activeCommands = activeCommandsQuery.Select(ac => ac.Value).ToArray();
            }
            if (activeCommands.Any() && _log.IsInfoEnabled)
            {
                if (source != null)
                {
                    _log.Info($"{RemoteAddress} - Canceling {activeCommands.Length} active command(s) from address {source.Value}.");
                }
                else
                {
                    _log.Info($"{RemoteAddress} - Canceling all {activeCommands.Length} active command(s).");
                }
            }
            // The commands are stopped concurrently. Each lambda catches its own exceptions, so
            // WhenAll does not fault because of StopAsync or Dispose.
            await Task.WhenAll(activeCommands.Select(async activeCommand =>
            {
                try
                {
                    if (_log.IsInfoEnabled)
                    {
                        _log.Info($"{RemoteAddress} - * '{activeCommand.Command.GetType().Name}' from address {activeCommand.Source}.");
                    }
                    await activeCommand.Command.StopAsync().ConfigureAwait(false);
                    (activeCommand.Command as IDisposable)?.Dispose();
                }
                catch (Exception ex)
                {
                    if (_log.IsErrorEnabled)
                    {
                        _log.Error($"{RemoteAddress} - Canceling command handler '{activeCommand.Command.GetType().Name}' called by {activeCommand.Source} raised an exception (ignored).", ex);
                    }
                }
            })).ConfigureAwait(false);
            IList<KeyValuePair<AddressedCommand, CommandProgressDelegate>> progressCallbacks;
            lock (_progressCallbacks)
            {
                if (source != null)
                {
                    // Every callback for the address is removed, including null ones, but only
                    // non-null callbacks are invoked below.
                    var handledCallbacks = _progressCallbacks.Where(kv => kv.Key.Address == source.Value).ToList();
                    progressCallbacks = handledCallbacks.Where(kv => kv.Value != null).ToList();
                    foreach (var kv in handledCallbacks)
                    {
                        _progressCallbacks.Remove(kv.Key);
                    }
                }
                else
                {
                    // Null callbacks are skipped by the filter, and Clear removes every entry,
                    // including those.
                    progressCallbacks = _progressCallbacks.Where(kv => kv.Value != null).ToList();
                    _progressCallbacks.Clear();
                }
            }
            if (progressCallbacks.Any() && _log.IsInfoEnabled)
            {
                if (source != null)
                {
                    _log.Info($"{Address} - Canceling {progressCallbacks.Count()} active command(s) to address {source.Value}.");
                }
                else
                {
                    _log.Info($"{Address} - Canceling all {progressCallbacks.Count()} active command(s).");
                }
            }
            foreach (var kv in progressCallbacks)
            {
                try
                {
                    // Each callback gets progress 0, a null section and the result "canceled",
                    // outside the lock. An exception is logged, and the remaining callbacks still
                    // run.
                    kv.Value(0, null, "canceled");
                }
                catch (Exception ex)
                {
                    if (_log.IsWarnEnabled)
                    {
                        _log.Warn($"Callback for command {kv.Key} failed with an exception (ignored)", ex);
                    }
                }
            }
        }
    }
}
