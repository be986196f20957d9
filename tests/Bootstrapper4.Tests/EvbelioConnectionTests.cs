/*
 * Runs two EvbelioConnection instances against each other over TCP on the loopback address. The
 * tests cover commands, notifications, long-running commands with progress and stop, the start-up
 * handshake, authorization, pings, data streams and throttling. xUnit creates a new instance for
 * each test, so each test gets its own listener, dispatcher and connection pair, and Dispose tears
 * them down. A test registers its server handlers on _serverHandlers before calling ConnectAsync,
 * then sends commands through _client. Several tests poll with WaitUntilAsync because handlers and
 * events run on other threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol.Commands;
using Welneza.Evbelio.Protocol.Data;
using Welneza.Evbelio.Protocol.Network;
using Welneza.Evbelio.Protocol.NotificationHandlers;
using Welneza.Evbelio.Protocol.Notifications;
using Welneza.Evbelio.Protocol.Protocol;
using Welneza.Evbelio.Protocol.ProtocolHandlers;
using Welneza.Rpc.Logging;
using Xunit;

namespace Bootstrapper4.Tests
{
    /// <summary>
    /// Found by the assembly dispatcher, which takes public top-level handlers.
    /// </summary>
    [Protocol("Echo", "Tests")]
    public class EchoHandler : BaseCommandHandler
    {
        /// <summary>
        /// Echoes the "text" attribute back as "reply". The text "deny" gives the result code
        /// "denied", which the client sees as an EvbelioCommandException.
        /// </summary>
        public override bool HandleCommand(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
        {
            var text = EvbelioCommandHelper.GetStringFromNode(command, "text");
            EvbelioCommandHelper.AddAttribute(response, "reply", text);
            EvbelioCommandHelper.SetResult(response, text == "deny" ? "denied" : "ok");
            return true;
        }
    }

    public class EvbelioConnectionTests : IDisposable
    {
        private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Both sides use this one address as the destination, since the two connections are joined
        /// directly with no routing between them.
        /// </summary>
        private static readonly EvbelioAddress Peer = EvbelioAddress.DontRoute;
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which ConnectAsync reads back from
        /// LocalEndPoint.
        /// </summary>
        private readonly TcpConnectionListener _listener = new TcpConnectionListener(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// Added to the server connection before it starts, so handlers registered here earlier in
        /// a test are in place for the first command.
        /// </summary>
        private readonly ProtocolDispatcher _serverHandlers = new ProtocolDispatcher();
        private EvbelioConnection _client;
        private EvbelioConnection _server;

        /// <summary>
        /// Two connections of the project over TCP on 127.0.0.1, each with its handlers in place
        /// before it starts.
        /// </summary>
        private async Task ConnectAsync(Action<EvbelioConnection> configureClient = null)
        {
            // Completes with the server-side connection the listener raises; TrySetResult keeps a
            // second event from throwing.
            var accepted = new TaskCompletionSource<INetworkConnection>();
            _listener.ConnectionEstablished += (s, e) => accepted.TrySetResult(e.Connection);
            _listener.Start();
            var tcp = new TcpClientConnection();
            await tcp.ConnectAsync("127.0.0.1", _listener.LocalEndPoint.Port, KeepAlive, KeepAlive);
            // The accepted connection is awaited only after the client connect, because the
            // listener raises it once the TCP connection is made.
            _server = new EvbelioConnection(await accepted.Task);
            _server.ProtocolDispatchers.Add(_serverHandlers);
            _server.Start();
            _client = new EvbelioConnection(tcp);
            // Runs before Start, so dispatchers added by a test, such as the progress or
            // initialization ones, already see the first message that arrives.
            configureClient?.Invoke(_client);
            _client.Start();
        }

        /// <summary>
        /// The null checks cover a test that fails before ConnectAsync assigns both connections.
        /// </summary>
        public void Dispose()
        {
            _client?.Dispose();
            _server?.Dispose();
            _listener.Stop(true, true);
        }

        /// <summary>
        /// Polls up to 250 times at 20 ms, about 5 seconds. The final Assert makes a timeout fail
        /// the test instead of ending the wait quietly.
        /// </summary>
        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 250 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        /// <summary>
        /// Sends a command named _name, in namespace _ns, carrying a "text" attribute, and keeps
        /// the "reply" attribute of the answer.
        /// </summary>
        public class TextCommand : BasePortalCommand
        {
            private readonly string _name;
            private readonly string _ns;

            public TextCommand(string name, string text, string ns = null)
            {
                _name = name;
                _ns = ns;
                Text = text;
            }

            public string Text { get; }

            public string Reply { get; private set; }

            protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
            {
                // A null namespace sends the command with none, which the Echo case at the
                // "unhandled" assert relies on.
                var xml = EvbelioCommandHelper.CreateCommand(_name, _ns);
                EvbelioCommandHelper.AddAttribute(xml, "text", Text);
                return Task.FromResult(xml);
            }

            protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
            {
                Reply = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "reply");
            }
        }

        /// <summary>
        /// Served through the FactoryProtocolDispatcher below, which creates it only for the name
        /// "Upper".
        /// </summary>
        public class UpperHandler : BaseCommandHandler
        {
            public override bool HandleCommand(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
            {
                EvbelioCommandHelper.AddAttribute(response, "reply", EvbelioCommandHelper.GetStringFromNode(command, "text").ToUpperInvariant());
                EvbelioCommandHelper.SetResult(response, "ok");
                return true;
            }
        }

        [Fact]
        public async Task CommandsAreAnsweredByTheirHandlers()
        {
            _serverHandlers.AddCommandHandler(null, "Reverse", (command, response, connection, source) =>
            {
                EvbelioCommandHelper.AddAttribute(response, "reply", new string(EvbelioCommandHelper.GetStringFromNode(command, "text").Reverse().ToArray()));
                EvbelioCommandHelper.SetResult(response, "ok");
                return Task.FromResult(true);
            });
            // Waits 3 seconds, well past the 200 ms timeout and cancellation used below, so those
            // calls end before any answer comes.
            _serverHandlers.AddCommandHandler(null, "Slow", async (command, response, connection, source) =>
            {
                await Task.Delay(3000);
                EvbelioCommandHelper.SetResult(response, "ok");
                return true;
            });
            var assemblyHandlers = new AssemblyProtocolDispatcher();
            // Picks up EchoHandler through its Protocol attribute under the "Tests" namespace.
            assemblyHandlers.LoadAssembly(typeof(EchoHandler).Assembly, "Tests");
            await ConnectAsync();
            // These dispatchers are added after Start; the commands below are sent later, so they
            // are still served.
            _server.ProtocolDispatchers.Add(assemblyHandlers);
            _server.ProtocolDispatchers.Add(new FactoryProtocolDispatcher(name => name == "Upper" ? new UpperHandler() : null, name => null));

            // The synchronous SendCommand returns the command itself, so its Reply can be read at
            // once.
            Assert.Equal("cba", _client.SendCommand(Peer, new TextCommand("Reverse", "abc")).Reply);
            Assert.Equal("ABC", (await _client.SendCommandAsync(Peer, new TextCommand("Upper", "abc"))).Reply);
            Assert.Equal("hi", (await _client.SendCommandAsync(Peer, new TextCommand("Echo", "hi", "Tests"))).Reply);
            Assert.True(_client.Connection.BytesWritten > 0);

            // A result code other than "ok" surfaces as EvbelioCommandException, carrying the code
            // the handler set.
            var denied = await Assert.ThrowsAsync<EvbelioCommandException>(() => _client.SendCommandAsync(Peer, new TextCommand("Echo", "deny", "Tests")));
            Assert.Equal("denied", denied.ResultCode);
            // Echo without the "Tests" namespace matches no handler, so the code is "unhandled".
            Assert.Equal("unhandled", (await Assert.ThrowsAsync<EvbelioCommandException>(() => _client.SendCommandAsync(Peer, new TextCommand("Echo", "x")))).ResultCode);
            await Assert.ThrowsAsync<TimeoutException>(() => _client.SendCommandAsync(Peer, new TextCommand("Slow", "x") { Timeout = TimeSpan.FromMilliseconds(200) }));
            using (var cancellation = new CancellationTokenSource(200))
            {
                // Cancellation may surface as TaskCanceledException or OperationCanceledException,
                // so ThrowsAnyAsync accepts either.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _client.SendCommandAsync(Peer, new TextCommand("Slow", "x"), cancellation.Token));
            }
        }

        [Fact]
        public async Task NotificationsReachRegisteredPeersOnly()
        {
            await ConnectAsync();
            var received = new List<string>();
            NotificationHandlerAsync handler = (connection, source, destination, notification) =>
            {
                // The handler runs off the test thread, so the list is locked here and read only
                // after the waits.
                lock (received)
                    received.Add(((ConnectionChangedNotification)notification).Client.Name);
                return Task.FromResult(true);
            };
            var notification = new ConnectionChangedNotification { Client = new Client { Name = "first", Address = new EvbelioAddress(7), IsConnected = true } };

            // Sent before the client registers, so it must not reach the handler; otherwise the
            // list would end with two entries.
            await _server.SendNotificationAsync(Peer, notification);
            await _client.RegisterNotificationAsync(Peer, typeof(ConnectionChangedNotification), handler);
            await _server.SendNotificationAsync(Peer, notification);
            await WaitUntilAsync(() => received.Count == 1);
            await _client.UnregisterForNotificationAsync(Peer, typeof(ConnectionChangedNotification), handler);
            // The same object is reused, so a delivery after unregistering would show up as
            // "second".
            notification.Client.Name = "second";
            await _server.SendNotificationAsync(Peer, notification);
            // The ping answer comes back on the same connection after the third notification, so
            // by the time it returns a wrongly delivered notification would have arrived.
            await _client.SendCommandAsync(Peer, new PingCommand());

            Assert.Equal(new[] { "first" }, received);
        }

        [Fact]
        public async Task CallerCodeRunsOffTheReceivePath()
        {
            await ConnectAsync();
            var answered = new TaskCompletionSource<PingCommand>();
            // The handler sends a command and awaits its answer from inside a notification. That
            // answer can only be read if the handler does not block incoming messages, and the
            // 2-second timeout bounds a hang.
            await _client.RegisterNotificationAsync(Peer, typeof(ConnectionChangedNotification), async (connection, source, destination, notification) =>
            {
                // The ping goes back to whoever sent the notification.
                answered.TrySetResult(await _client.SendCommandAsync(source, new PingCommand { Timeout = TimeSpan.FromSeconds(2) }));
                return true;
            });

            var ping = await _client.SendCommandAsync(Peer, new PingCommand { Timeout = TimeSpan.FromSeconds(2) });
            // Once the await returns, a plain ping has fully finished and is no longer executing.
            Assert.False(ping.IsExecuting);
            _client.SendCommand(Peer, new PingCommand { Timeout = TimeSpan.FromSeconds(2) });
            await _server.SendNotificationAsync(Peer, new ConnectionChangedNotification { Client = new Client { Name = "x", Address = new EvbelioAddress(7) } });
            await WaitUntilAsync(() => answered.Task.IsCompleted);
        }

        /// <summary>
        /// Counts to its end in steps, reporting progress, until stopped.
        /// </summary>
        [Protocol("Count")]
        public class CountHandler : IProtocolLongRunningWithProgressCommandHandler
        {
            /// <summary>
            /// Static because the dispatcher creates the handler instances itself, and tests can
            /// reach them only through this list. Each test clears it after connecting.
            /// </summary>
            public static readonly List<string> Stops = new List<string>();
            /// <summary>
            /// Awaited only when the step count is 0, so such a command runs until StopAsync
            /// completes this.
            /// </summary>
            private readonly TaskCompletionSource<string> _stop = new TaskCompletionSource<string>();

            public string Result { get; private set; }

            public event EventHandler<CommandStoppedEventArgs> Stopped;

            public event EventHandler<ProgressEventArgs> ProgressChanged;

            /// <summary>
            /// The "text" attribute holds the step count, 0 if missing. The answer is "ok" at once,
            /// and the counting runs in the returned CommandResponse. For 4 steps the loop reports
            /// 100*1/4=25, then 50 and 75, then stops with "ok"; for 0 steps it reports nothing and
            /// waits for a stop.
            /// </summary>
            public Task<CommandResponse> HandleXmlCommandAsync(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
            {
                var steps = EvbelioCommandHelper.GetIntegerFromNode(command, "text", 0);
                EvbelioCommandHelper.SetResult(response, "ok");
                return Task.FromResult(new CommandResponse(true, () => Task.Run(async () =>
                {
                    for (var step = 1; step < steps; step++)
                    {
                        await Task.Delay(20);
                        ProgressChanged?.Invoke(this, new ProgressEventArgs(100 * step / steps, "step " + step));
                    }

                    var result = steps > 0 ? "ok" : await _stop.Task;
                    // Raising Stopped with the result ends the command for the client, whose
                    // WaitForCompletionAsync returns or fails.
                    Stopped?.Invoke(this, new CommandStoppedEventArgs(result));
                })));
            }

            public Task StopAsync()
            {
                // Locked because stops can come from different threads, such as a client request
                // or a dropped connection.
                lock (Stops)
                    Stops.Add("stopped");
                _stop.TrySetResult("stopped");
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task LongRunningCommandsReportProgressAndStop()
        {
            // Registered by type, so the dispatcher creates the CountHandler instances.
            _serverHandlers.AddCommandHandler<CountHandler>();
            // A second dispatcher holding the progress handler beside the connection's own.
            var progressHandlers = new ProtocolDispatcher();
            progressHandlers.AddNotificationHandler<ProgressNotificationHandler>();
            await ConnectAsync(c => c.ProtocolDispatchers.Add(progressHandlers));
            // Cleared after connecting because the static list keeps entries from earlier tests.
            CountHandler.Stops.Clear();

            var counting = new TextCommand("Count", "4");
            var progress = new List<int>();
            counting.ProgressChanged += (s, e) => progress.Add(e.Progress);
            await _client.SendCommandAsync(Peer, counting);
            await counting.WaitForCompletionAsync();
            // Four steps give the three progress values 25, 50 and 75, with no report for the
            // final step.
            Assert.Equal(new[] { 25, 50, 75 }, progress);

            var endless = await _client.SendCommandAsync(Peer, new TextCommand("Count", "0"));
            // The "0" command never ends on its own; stopping it from the client calls the server
            // handler's StopAsync, which records one entry.
            await endless.StopAsync();
            await WaitUntilAsync(() => CountHandler.Stops.Count == 1);

            // The final result waits for the command's own tasks; a failed one fails the wait.
            var background = new TaskCompletionSource<bool>();
            var waiting = await _client.SendCommandAsync(Peer, new BackgroundCountCommand(background.Task));
            // With two steps the handler finishes after about 20 ms, so still executing after 300
            // ms shows that the registered background task keeps the command open.
            await Task.Delay(300);
            Assert.True(waiting.IsExecuting);
            background.SetException(new InvalidOperationException("lost"));
            // The wait rethrows the background task's own exception, with its message "lost".
            Assert.Equal("lost", (await Assert.ThrowsAsync<InvalidOperationException>(() => waiting.WaitForCompletionAsync())).Message);
            await WaitUntilAsync(() => !waiting.IsExecuting);

            var dropped = await _client.SendCommandAsync(Peer, new TextCommand("Count", "0"));
            _server.Connection.Close(true);
            // Dropping the connection under a running command fails the client's wait with the
            // code "canceled" and stops the server handler, making the second entry.
            Assert.Equal("canceled", (await Assert.ThrowsAsync<EvbelioCommandException>(() => dropped.WaitForCompletionAsync())).ResultCode);
            await WaitUntilAsync(() => CountHandler.Stops.Count == 2);
        }

        public class BackgroundCountCommand : TextCommand
        {
            private readonly Task _background;

            /// <summary>
            /// Two steps give one progress report of 50 before the handler finishes.
            /// </summary>
            public BackgroundCountCommand(Task background) : base("Count", "2")
            {
                _background = background;
            }

            protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
            {
                // Registers the pending task instead of reading a reply, so the command's
                // completion waits for it.
                RegisterTask(_background);
            }
        }

        [Fact]
        public async Task CancelledWaitStopsTheCommand()
        {
            // The non-generic form, registering the handler type under a name with no namespace.
            _serverHandlers.AddCommandHandler(null, "Count", typeof(CountHandler));
            await ConnectAsync();
            CountHandler.Stops.Clear();
            var endless = await _client.SendCommandAsync(Peer, new TextCommand("Count", "0"));

            using (var cancellation = new CancellationTokenSource(100))
            {
                // Cancelling the wait after 100 ms both throws to the caller and is expected to
                // stop the handler on the server.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => endless.WaitForCompletionAsync(cancellation.Token));
            }

            await WaitUntilAsync(() => CountHandler.Stops.Count == 1);
        }

        /// <summary>
        /// Sent by the server to the client, whose initialization dispatcher answers it.
        /// </summary>
        public class GetInfoCommand : BasePortalCommand
        {
            public GetInfoResponse Info { get; } = new GetInfoResponse();

            protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
            {
                var xml = EvbelioCommandHelper.CreateCommand("GetInfo");
                // Sends "portal" as the application and the current UTC time, which the start-up
                // test checks on both sides.
                new GetInfoRequest { Application = "portal", TimestampUtc = DateTime.UtcNow }.CreateXml(xml);
                return Task.FromResult(xml);
            }

            protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
            {
                Info.ParseXml(xmlResponse);
            }
        }

        [Fact]
        public async Task ClientStartsUpThroughTheInitializationDispatcher()
        {
            GetInfoRequest asked = null;
            // The callback sees the parsed request and fills in the response the client sends
            // back.
            var initialization = new InitializationProtocolDispatcher((request, response) =>
            {
                asked = request;
                response.Platform = "test-platform";
            });
            await ConnectAsync(c => c.ProtocolDispatchers.Add(initialization));
            // The wait starts before the server sends anything, so it sees the whole handshake.
            var connected = initialization.WaitForConnectionAsync();

            var info = (await _server.SendCommandAsync(Peer, new GetInfoCommand())).Info;
            // The client is expected to take this address as its own and to complete the pending
            // wait with it.
            await _server.SendNotificationAsync(Peer, new InitializedNotification { Address = new EvbelioAddress(0x0102), InstanceId = Guid.NewGuid() });

            Assert.Equal("portal", asked.Application);
            Assert.Equal("test-platform", info.Platform);
            // The timestamp is taken as set within the last minute, so the check tolerates slow
            // runs.
            Assert.True(info.TimestampUtc > DateTime.UtcNow.AddMinutes(-1));
            Assert.Equal(new EvbelioAddress(0x0102), (await connected).Address);
            Assert.Equal(new EvbelioAddress(0x0102), _client.Address);

            // An error after start-up ends the connection, instead of failing in the handler.
            await _server.SendNotificationAsync(Peer, new ErrorNotification { Code = "invalid-credentials" });
            await WaitUntilAsync(() => !_server.IsConnected);
        }

        [Fact]
        public async Task ClientStartUpFailsOnALoginError()
        {
            var initialization = new InitializationProtocolDispatcher();
            await ConnectAsync(c => c.ProtocolDispatchers.Add(initialization));
            var connecting = initialization.WaitForConnectionAsync();

            // A login error fails the pending wait with AuthorizedConnectException, carrying the
            // result and attempt count from the notification.
            await _server.SendNotificationAsync(Peer, new LoginErrorNotification { Result = LogonResult.AccountLocked, FailedLoginAttempts = 3 });

            var error = await Assert.ThrowsAsync<AuthorizedConnectException>(() => connecting);
            Assert.Equal(LogonResult.AccountLocked, error.Result);
            Assert.Equal(3, error.FailedLoginAttempts);
            // A caller that starts waiting after the error gets it too.
            var late = initialization.WaitForConnectionAsync();
            // The 2-second delay guards against a hang: a late caller must finish at once, not
            // wait for a handshake that will not come.
            Assert.Same(late, await Task.WhenAny(late, Task.Delay(2000)));
            // The late caller gets the very same exception instance, not a new one.
            Assert.Same(error, await Assert.ThrowsAsync<AuthorizedConnectException>(() => late));
        }

        [Fact]
        public async Task AuthorizeAndAutoUpdateReadTheirAnswers()
        {
            // Registered under the "Auth" namespace. A wrong password answers "denied" with a
            // reason and attempt count; the right one returns a token, the user name and one group
            // holding one role.
            _serverHandlers.AddCommandHandler("Auth", "Authorize", (command, response, connection, source) =>
            {
                var password = EvbelioCommandHelper.GetStringFromNode(command, "password");
                if (password != "secret")
                {
                    EvbelioCommandHelper.AddAttribute(response, "reason", LogonResult.AccountLocked);
                    EvbelioCommandHelper.AddAttribute(response, "failed-attempts", 3);
                    EvbelioCommandHelper.SetResult(response, "denied");
                    return Task.FromResult(true);
                }

                EvbelioCommandHelper.AddAttribute(response, "token", "t-1");
                EvbelioCommandHelper.AddAttribute(response, "user-name", EvbelioCommandHelper.GetStringFromNode(command, "user-name"));
                var group = EvbelioCommandHelper.AddElement(response, "group");
                EvbelioCommandHelper.AddAttribute(group, "name", "operators");
                EvbelioCommandHelper.AddAttribute(EvbelioCommandHelper.AddElement(group, "role"), "name", "start");
                EvbelioCommandHelper.SetResult(response, "ok");
                return Task.FromResult(true);
            });
            _serverHandlers.AddCommandHandler(null, "AutoUpdate", async (command, response, connection, source) =>
            {
                // Delays the answer so the command is still being sent when the test tries to
                // change Application.
                await Task.Delay(200);
                EvbelioCommandHelper.AddAttribute(EvbelioCommandHelper.AddElement(response, "release"), "version", EvbelioCommandHelper.GetStringFromNode(command, "application") + "-2.1");
                EvbelioCommandHelper.SetResult(response, "ok");
                return true;
            });
            await ConnectAsync();

            var authorized = await _client.SendCommandAsync(Peer, new AuthorizeCommand("jan", "secret"));
            var refused = new AuthorizeCommand("jan", "wrong");
            // The refused command still reads its reason and attempts despite the exception, as
            // the asserts on refused show.
            await Assert.ThrowsAsync<EvbelioCommandException>(() => _client.SendCommandAsync(Peer, refused));
            var update = new AutoUpdateCommand { UpdateUrl = "https://updates.invalid/", Application = "hmi" };
            var updating = _client.SendCommandAsync(Peer, update);
            // Changing Application while the command is in flight throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => update.Application = "other");
            await updating;

            Assert.Equal(LogonResult.Success, authorized.Result);
            Assert.Equal("t-1", authorized.Token);
            Assert.Equal("start", authorized.Groups.Single().Roles.Single().Name);
            Assert.Equal(LogonResult.AccountLocked, refused.Result);
            Assert.Equal(3, refused.FailedLoginAttempts);
            // The handler builds the version as application plus "-2.1", here "hmi-2.1", which the
            // command exposes through Patches.
            Assert.Equal("hmi-2.1", update.Patches.Single().Version);
        }

        [Fact]
        public async Task PingsKeepTheConnectionAlive()
        {
            await ConnectAsync();
            var logger = new RecordingLogger();
            // Pinging starts while this context is active, and the ping loop keeps logging to it
            // after the block ends, as the wait below shows.
            using (new LogContext(logger, LogLevel.Information, true))
            {
                _client.PingInterval = TimeSpan.FromMilliseconds(100);
            }

            // Needs at least two successful pings at the 100 ms interval, so pinging repeats
            // rather than running once.
            await WaitUntilAsync(() => logger.Lines.Count(l => l == "dependency Evbelio:CMD:Ping: success") >= 2);
            _client.PingInterval = TimeSpan.Zero;
        }

        [Fact]
        public async Task PingsEndWithTheConnection()
        {
            // The logger reaches the receive path too, where a drop is handled.
            var logger = new RecordingLogger();
            using (new LogContext(logger, LogLevel.Information, true))
            {
                await ConnectAsync();
                _client.PingInterval = TimeSpan.FromMilliseconds(50);
            }

            // Locked because pings log from other threads while the test counts the lines.
            Func<int> pings = () =>
            {
                lock (logger.Lines)
                    return logger.Lines.Count(l => l.StartsWith("dependency Evbelio:CMD:Ping"));
            };
            await WaitUntilAsync(() => pings() >= 1);
            _server.Connection.Close(true);
            await WaitUntilAsync(() => !_client.IsConnected);
            // The 200 ms pause lets a ping already under way finish before the count is taken.
            await Task.Delay(200);
            var afterDrop = pings();
            await Task.Delay(500);

            // Over 500 ms, ten ping intervals of 50 ms, no new ping line may appear once the
            // connection is gone.
            Assert.Equal(afterDrop, pings());
        }

        /// <summary>
        /// Writes its data to an outgoing stream while building the command, and puts the stream id
        /// in the XML so the handler can find the stream.
        /// </summary>
        public class UploadCommand : BasePortalCommand
        {
            private readonly byte[] _data;
            private readonly StreamCompression _compression;

            public UploadCommand(byte[] data, StreamCompression compression)
            {
                _data = data;
                _compression = compression;
            }

            public int Received { get; private set; }

            protected override async Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
            {
                var xml = EvbelioCommandHelper.CreateCommand("Upload");
                // The stream is disposed before the XML is returned, so all data is written before
                // the command itself is sent.
                using (var stream = await AllocateOutgoingStreamAsync(evbelioConnection, destination, "files", _compression, 16384, -1))
                {
                    EvbelioCommandHelper.AddAttribute(xml, "stream-id", stream.StreamId);
                    // Writes in pieces of 10000 bytes: 100000 bytes take ten writes, and 25000
                    // bytes would take 10000, 10000 and 5000.
                    for (var offset = 0; offset < _data.Length; offset += 10000)
                        await stream.WriteAsync(_data, offset, Math.Min(10000, _data.Length - offset));
                }

                return xml;
            }

            protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
            {
                // A missing "received" attribute gives -1, which fails the length check in the
                // test.
                Received = EvbelioCommandHelper.GetIntegerFromNode(xmlResponse, "received", -1);
            }
        }

        /// <summary>
        /// Sends 200 KB to the caller once its answer, which names the stream, is out.
        /// </summary>
        public class DownloadHandler : IProtocolCommandHandler
        {
            public async Task<CommandResponse> HandleXmlCommandAsync(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
            {
                // Allocates the stream toward the caller, and its id goes into the answer the
                // caller reads.
                var stream = await evbelioConnection.AllocateStreamAsync(source, "files", StreamCompression.PerStream);
                EvbelioCommandHelper.AddAttribute(response, "stream-id", stream.StreamId);
                EvbelioCommandHelper.SetResult(response, "ok");
                // The action writes 204800 zero bytes after the answer, which is when the caller
                // starts reading.
                return new CommandResponse(true, () =>
                {
                    using (var outgoing = new CompressedOutgoingEvbelioStream(stream, "files", 16384, 0, 0, StreamCompression.PerStream, null))
                        outgoing.Write(new byte[204800], 0, 204800);
                });
            }
        }

        public class DownloadCommand : BasePortalCommand
        {
            public long Received { get; private set; }

            protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
            {
                return Task.FromResult(EvbelioCommandHelper.CreateCommand("Download"));
            }

            protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
            {
                var copy = new System.IO.MemoryStream();
                // Reads the whole stream synchronously inside ProcessResponse, so the response
                // handling blocks until all bytes arrive.
                RegisterIncomingStream(evbelioConnection, source, EvbelioCommandHelper.GetIntegerFromNode(xmlResponse, "stream-id", 0)).CopyTo(copy);
                Received = copy.Length;
            }
        }

        [Fact]
        public async Task AResponseReadsTheStreamThatFollowsIt()
        {
            _serverHandlers.AddCommandHandler(null, "Download", new DownloadHandler());
            await ConnectAsync();

            var download = _client.SendCommandAsync(Peer, new DownloadCommand());
            // The ping after the download must finish within 10 seconds, showing the connection
            // still serves commands after a response that read a stream.
            var ping = download.ContinueWith(_ => _client.SendCommandAsync(Peer, new PingCommand { Timeout = TimeSpan.FromSeconds(2) })).Unwrap();
            Assert.Same(ping, await Task.WhenAny(ping, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(204800, download.Result.Received);
            await ping;
        }

        [Theory]
        [InlineData(StreamCompression.None)]
        [InlineData(StreamCompression.PerPacket)]
        [InlineData(StreamCompression.PerStream)]
        public async Task StreamsCarryTheirBytes(StreamCompression compression)
        {
            byte[] uploaded = null;
            // Reads the whole incoming stream into memory before answering, and reports its
            // length.
            _serverHandlers.AddCommandHandler(null, "Upload", async (command, response, connection, source) =>
            {
                using (var incoming = connection.RegisterIncomingStream(source, EvbelioCommandHelper.GetIntegerFromNode(command, "stream-id", 0)))
                using (var copy = new System.IO.MemoryStream())
                {
                    await incoming.CopyToAsync(copy);
                    uploaded = copy.ToArray();
                }

                EvbelioCommandHelper.AddAttribute(response, "received", uploaded.Length);
                EvbelioCommandHelper.SetResult(response, "ok");
                return true;
            });
            await ConnectAsync();
            var random = new Random(1);
            // A fixed seed makes the data repeatable. Every seventh byte is random and the rest
            // repeat i % 13, so each compression mode gets both patterned and noisy bytes.
            var data = Enumerable.Range(0, 100000).Select(i => (byte)(i % 7 == 0 ? random.Next(256) : i % 13)).ToArray();

            var upload = await _client.SendCommandAsync(Peer, new UploadCommand(data, compression));

            Assert.Equal(data.Length, upload.Received);
            Assert.Equal(data, uploaded);
        }

        [Fact]
        public async Task StreamThrottleLimitsTheRate()
        {
            _serverHandlers.AddCommandHandler(null, "Upload", async (command, response, connection, source) =>
            {
                using (var incoming = connection.RegisterIncomingStream(source, EvbelioCommandHelper.GetIntegerFromNode(command, "stream-id", 0)))
                    await incoming.CopyToAsync(System.IO.Stream.Null);
                EvbelioCommandHelper.SetResult(response, "ok");
                return true;
            });
            await ConnectAsync();
            var data = new byte[100000];

            // The throttle is set on the client, which is the side sending the upload stream.
            _client.StreamThrottle.ThrottleBytesPerSec = 200000;
            var watch = Stopwatch.StartNew();
            await _client.SendCommandAsync(Peer, new UploadCommand(data, StreamCompression.None));

            // 100,000 bytes at 200,000 bytes a second take half a second.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0.4, 5);
        }
    }
}
