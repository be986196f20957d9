/*
 * Runs the block protocol over one network connection. A long-running task reads blocks and
 * dispatches them by type. A response completes the pending command with the same block number. A
 * command goes to OnCommandReceivedAsync and is answered under its number. Notifications and the
 * final disconnect run in order in the _received chain, and stream data goes to the incoming
 * stream for its source and id. One semaphore serializes writes, and Disconnect runs once to end
 * pending commands and streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Async;
using Welneza.Evbelio.Protocol.Network;
using Welneza.Rpc.Logging;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// The protocol engine over one network connection: commands and their responses,
    /// notifications and streams, as blocks. A block is a 14-byte header (type, flags, source,
    /// destination, block number or stream id, namespace length, payload length; big-endian),
    /// the UTF-8 namespace and the payload (UTF-8 XML, or stream data).
    /// Start begins reading. A response completes its command off the reading at once, and the
    /// notifications that follow it wait for that; notifications are handled one after the other,
    /// in the order they arrive; commands each on their own.
    /// </summary>
    public abstract class BaseEvbelioConnection : DisposableBase
    {
        /// <summary>
        /// Header offsets: 0 type, 1 flags, 2–3 source, 4–5 destination, 6–9 number, 10 namespace
        /// length, 11–13 payload length.
        /// </summary>
        internal const int HeaderLength = 14;
        /// <summary>
        /// Flags are bits: 1 means this block's payload is Deflate-compressed, 2 marks the end of a
        /// stream, 4 is set on data blocks of streams sent with PerStream compression.
        /// </summary>
        internal const byte CompressedFlag = 1;
        internal const byte EndOfStreamFlag = 2;
        internal const byte StreamCompressedFlag = 4;
        /// <summary>
        /// The largest value the three payload-length bytes hold, 16777215.
        /// </summary>
        private const int MaxPayloadLength = 0xFFFFFF;

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(BaseEvbelioConnection));

        /// <summary>
        /// One writer at a time, so the bytes of two frames never interleave on the stream.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Commands sent and not yet completed, by block number; incoming responses are matched
        /// through it.
        /// </summary>
        private readonly Dictionary<int, AsyncResult> _pendingCommands = new Dictionary<int, AsyncResult>();
        private readonly Dictionary<int, EvbelioStream> _outgoingStreams = new Dictionary<int, EvbelioStream>();
        /// <summary>
        /// Keyed by source address and stream id together, since different sources may use the same
        /// id.
        /// </summary>
        private readonly Dictionary<KeyValuePair<EvbelioAddress, int>, IncomingEvbelioStream> _incomingStreams = new Dictionary<KeyValuePair<EvbelioAddress, int>, IncomingEvbelioStream>();
        private readonly object _sync = new object();
        /// <summary>
        /// Tail of the chain that orders notifications, response completions and the disconnect;
        /// replaced only under _sync.
        /// </summary>
        private Task _received = Task.CompletedTask;
        private int _blockNumber;
        private int _streamId;
        private int _started;
        private int _disconnected;

        protected BaseEvbelioConnection(INetworkConnection connection)
        {
            Connection = connection;
        }

        public INetworkConnection Connection { get; }

        /// <summary>
        /// This node's address, the source of the blocks it sends.
        /// </summary>
        public EvbelioAddress Address { get; set; } = EvbelioAddress.DontRoute;

        public EvbelioAddress RemoteAddress { get; set; } = EvbelioAddress.DontRoute;

        public TimeSpan DefaultCommandTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public LogLevel DependencyLoglevel { get; set; } = LogLevel.Information;

        public bool IsConnected => _disconnected == 0 && Connection.IsConnected;

        /// <summary>
        /// Starts reading blocks; call it once the handlers are in place.
        /// </summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref _started, 1) != 0)
                return;
            // Closing of the network connection ends this connection too; Disconnect ignores the
            // repeat when it started that close itself.
            Connection.ConnectionClosed += (s, e) => Disconnect();
            // Reads block the calling thread, so LongRunning asks for a dedicated thread instead
            // of a pool thread.
            Task.Factory.StartNew(ReceiveBlocks, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public IAsyncResult BeginSendCommand(EvbelioAddress destination, XmlElement xmlCommand, TimeSpan timeout, AsyncCallback callback, object state)
        {
            // Interlocked.Increment gives the first command number 1 and concurrent senders
            // distinct numbers; the completed callback removes the command from the table,
            // whatever ended it.
            var asyncResult = new AsyncResult(Interlocked.Increment(ref _blockNumber), timeout, callback, state, r =>
            {
                lock (_pendingCommands)
                    _pendingCommands.Remove(r.BlockNumber);
            });
            // Listed before it is written, so a response that arrives at once finds it.
            lock (_pendingCommands)
                _pendingCommands.Add(asyncResult.BlockNumber, asyncResult);
            // After a disconnect the command is cancelled at once, which also removes it from the
            // table again; otherwise a failed write, including the IOException WriteFrameAsync
            // throws once disconnected, completes the command with that error.
            if (_disconnected != 0)
                asyncResult.Cancel();
            else
                WriteXmlAsync(BlockType.Command, destination, asyncResult.BlockNumber, xmlCommand)
                    .ContinueWith(t => asyncResult.Complete(null, t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
            return asyncResult;
        }

        /// <summary>
        /// The response; throws the timeout, cancellation or error the command ended with.
        /// </summary>
        public XmlElement EndSendCommand(IAsyncResult asyncResult)
        {
            // Blocks the calling thread until completion; an IAsyncResult not made by
            // BeginSendCommand fails the cast.
            return ((AsyncResult)asyncResult).GetResponse();
        }

        protected Task SendNotificationAsync(EvbelioAddress destination, XmlElement xmlNotification)
        {
            return WriteXmlAsync(BlockType.Notification, destination, 0, xmlNotification);
        }

        public Task<EvbelioStream> AllocateStreamAsync(EvbelioAddress destination, string ns, StreamCompression compression)
        {
            // Stream ids come from their own counter, starting at 1, separate from block numbers.
            var stream = new EvbelioStream(this, destination, ns, compression, Interlocked.Increment(ref _streamId));
            lock (_outgoingStreams)
                _outgoingStreams.Add(stream.StreamId, stream);
            return Task.FromResult(stream);
        }

        public Task SendStreamDataAsync(EvbelioStream stream, EvbelioBuffer buffer, int length)
        {
            // PerPacket sets CompressedFlag, PerStream sets StreamCompressedFlag, any other
            // setting no flag.
            var flags = stream.Compression == StreamCompression.PerPacket ? CompressedFlag
                : stream.Compression == StreamCompression.PerStream ? StreamCompressedFlag : (byte)0;
            var frame = buffer.GetBuffer();
            // The header is written in place at the start of the buffer, and the frame is sent
            // from there through DataOffset + length bytes.
            WriteHeader(frame, BlockType.Stream, flags, stream.Source, stream.Destination, stream.StreamId, buffer.NamespaceLength, length);
            return WriteFrameAsync(frame, buffer.DataOffset + length);
        }

        /// <summary>
        /// Forgets an outgoing stream and, when asked, tells its destination that it has ended.
        /// </summary>
        public async Task FreeStreamAsync(int streamId, bool sendEndOfStream)
        {
            EvbelioStream stream;
            lock (_outgoingStreams)
            {
                if (_outgoingStreams.TryGetValue(streamId, out stream))
                    _outgoingStreams.Remove(streamId);
            }

            if (stream != null && sendEndOfStream && _disconnected == 0)
            {
                // An end-of-stream block is a bare 14-byte header with flag 2 and empty namespace
                // and payload.
                var frame = new byte[HeaderLength];
                WriteHeader(frame, BlockType.Stream, EndOfStreamFlag, stream.Source, stream.Destination, streamId, 0, 0);
                await WriteFrameAsync(frame, frame.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The stream that the source sends under this number; data that came before it was
        /// asked for is kept for it.
        /// </summary>
        public IncomingEvbelioStream RegisterIncomingStream(EvbelioAddress source, int streamNumber)
        {
            var key = new KeyValuePair<EvbelioAddress, int>(source, streamNumber);
            lock (_incomingStreams)
            {
                // Whichever side comes first, the reading loop with early data or the consumer,
                // creates the stream; the other gets the same instance.
                if (!_incomingStreams.TryGetValue(key, out var stream))
                {
                    stream = new IncomingEvbelioStream(this, key);
                    // A stream made after the disconnect is completed at once, so its reader does
                    // not wait for data that cannot come.
                    if (_disconnected != 0)
                        stream.Complete();
                    _incomingStreams.Add(key, stream);
                }

                return stream;
            }
        }

        internal void UnregisterIncomingStream(KeyValuePair<EvbelioAddress, int> key)
        {
            lock (_incomingStreams)
                _incomingStreams.Remove(key);
        }

        protected virtual Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handlers fill xmlResponse; a null or unhandled CommandResponse makes HandleCommandAsync
        /// send an "error" or "unhandled" result instead.
        /// </summary>
        protected abstract Task<CommandResponse> OnCommandReceivedAsync(int blockNumber, EvbelioAddress source, EvbelioAddress destination, string evbelioNamespace, XmlElement xmlCommand, XmlElement xmlResponse);

        protected abstract Task<bool> OnNotificationReceivedAsync(int blockNumber, EvbelioAddress source, EvbelioAddress destination, string evbelioNamespace, XmlElement xmlNotification);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disconnect first, so pending commands and streams are ended before the network
                // connection is disposed.
                Disconnect();
                (Connection as IDisposable)?.Dispose();
            }
        }

        public override string ToString()
        {
            return $"{Address} ({Connection})";
        }

        private void ReceiveBlocks()
        {
            var header = new byte[HeaderLength];
            try
            {
                var stream = Connection.Stream;
                // Read returns false when the stream ends between or inside blocks, which ends the
                // loop without an exception.
                while (Read(stream, header))
                {
                    // Sizes come from the header: byte 10 allows up to 255 namespace bytes, and
                    // bytes 11–13 give the payload, e.g. 0x00 0x01 0x02 gives 258.
                    var ns = new byte[header[10]];
                    var payload = new byte[(header[11] << 16) | (header[12] << 8) | header[13]];
                    if (!Read(stream, ns) || !Read(stream, payload))
                        break;
                    // The number is rebuilt from bytes 6–9, high byte first; an empty namespace
                    // becomes null.
                    OnBlockReceived((BlockType)header[0], header[1], new EvbelioAddress(ReadUInt16(header, 2)), new EvbelioAddress(ReadUInt16(header, 4)),
                        (header[6] << 24) | (header[7] << 16) | (header[8] << 8) | header[9], ns.Length > 0 ? Encoding.UTF8.GetString(ns) : null, payload);
                }
            }
            catch (Exception e)
            {
                // Errors after a deliberate disconnect, such as the closed stream failing a read,
                // are not logged as a lost connection.
                if (_disconnected == 0 && _log.IsInfoEnabled)
                    _log.Info($"{this} - Connection lost: {e.Message}");
            }
            finally
            {
                // Runs on every way out of the loop, clean end or error.
                Disconnect();
            }
        }

        private void OnBlockReceived(BlockType type, byte flags, EvbelioAddress source, EvbelioAddress destination, int number, string ns, byte[] payload)
        {
            switch (type)
            {
                case BlockType.Response:
                    AsyncResult pending;
                    lock (_pendingCommands)
                        _pendingCommands.TryGetValue(number, out pending);
                    // A response whose command already timed out or was cancelled is no longer
                    // pending and is dropped.
                    if (pending != null)
                    {
                        // Off the reading, so the command may read a stream that follows its
                        // response, and not behind the notifications, since a notification handler
                        // may await a command; later notifications wait for it.
                        var xmlResponse = ReadXml(flags, payload, ns);
                        var completion = Task.Run(() =>
                        {
                            try
                            {
                                pending.Complete(xmlResponse, null);
                            }
                            catch (Exception e)
                            {
                                _log.Error($"{this} - Unable to process a received block.", e);
                            }
                        });
                        // WhenAll joins the completion into the chain without ordering it after
                        // the chain's earlier tasks.
                        lock (_sync)
                            _received = Task.WhenAll(_received, completion);
                    }

                    break;
                case BlockType.Notification:
                    var xmlNotification = ReadXml(flags, payload, ns);
                    // Parsed here in arrival order; only the handler call is queued.
                    Enqueue(() => OnNotificationReceivedAsync(number, source, destination, ns, xmlNotification));
                    break;
                case BlockType.Command:
                    var xmlCommand = ReadXml(flags, payload, ns);
                    // Each command runs on the pool, so a slow handler holds up neither reading
                    // nor other commands.
                    Task.Run(() => HandleCommandAsync(number, source, destination, ns, xmlCommand));
                    break;
                case BlockType.Stream:
                    // The number field of a stream block is the stream id, matched together with
                    // the source address.
                    RegisterIncomingStream(source, number).Receive(payload, flags);
                    break;
            }
        }

        /// <summary>
        /// Notifications and the disconnect run one after the other, each to its end, and after
        /// the responses that came before them.
        /// </summary>
        private void Enqueue(Func<Task> action)
        {
            lock (_sync)
            {
                // Unwrap makes the next step wait for the task the action returns, not just its
                // start. ContinueWith without options runs after any outcome, including the
                // cancelled task left when the OnlyOnFaulted step is skipped, so a failing step
                // never stalls the chain.
                _received = _received.ContinueWith(_ => action(), TaskScheduler.Default).Unwrap()
                    .ContinueWith(t => _log.Error($"{this} - Unable to process a received block.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private async Task HandleCommandAsync(int blockNumber, EvbelioAddress source, EvbelioAddress destination, string ns, XmlElement xmlCommand)
        {
            var xmlResponse = EvbelioCommandHelper.CreateCommand(xmlCommand.Name);
            CommandResponse response = null;
            // Handlers log into the context of the command they handle.
            using (new LogContext())
            {
                try
                {
                    response = await OnCommandReceivedAsync(blockNumber, source, destination, ns, xmlCommand, xmlResponse).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Warn($"{this} - Command '{xmlCommand.Name}' from {source} failed.", e);
                }
            }

            // A handler exception leaves response null and sends "error"; an unhandled command
            // sends "unhandled". Either way a fresh element replaces whatever the handler wrote.
            if (response == null || !response.IsHandled)
            {
                xmlResponse = EvbelioCommandHelper.CreateCommand(xmlCommand.Name);
                EvbelioCommandHelper.SetResult(xmlResponse, response == null ? "error" : "unhandled");
            }

            try
            {
                // Sent to the command's source under its block number, which is how the sender
                // finds its pending command.
                await WriteXmlAsync(BlockType.Response, source, blockNumber, xmlResponse).ConfigureAwait(false);
                // Runs only after the response is written; a failed write skips it.
                response?.AfterResponseSent?.Invoke();
            }
            catch (Exception e)
            {
                _log.Warn($"{this} - Unable to answer command '{xmlCommand.Name}' from {source}.", e);
            }
        }

        private void Disconnect()
        {
            // Reached from Start's close handler, the reading loop and Dispose; only the first
            // call continues.
            if (Interlocked.Exchange(ref _disconnected, 1) != 0)
                return;

            try
            {
                // With a TcpConnection this raises ConnectionClosed, whose handler from Start
                // calls back here and returns at once.
                Connection.Close(true);
            }
            catch (Exception e)
            {
                _log.Debug($"{this} - Closing the connection failed (ignored).", e);
            }

            AsyncResult[] pending;
            // Copied first, since each Cancel removes its command from the table under the same
            // lock.
            lock (_pendingCommands)
                pending = _pendingCommands.Values.ToArray();
            foreach (var command in pending)
                command.Cancel();

            IncomingEvbelioStream[] incoming;
            lock (_incomingStreams)
                incoming = _incomingStreams.Values.ToArray();
            foreach (var stream in incoming)
                stream.Complete();

            lock (_outgoingStreams)
                _outgoingStreams.Clear();

            // Queued behind the notifications already received, so OnDisconnectedAsync runs after
            // them.
            Enqueue(OnDisconnectedAsync);
        }

        private Task WriteXmlAsync(BlockType type, EvbelioAddress destination, int number, XmlElement xml)
        {
            var ns = EvbelioCommandHelper.GetNamespace(xml);
            var nsBytes = string.IsNullOrEmpty(ns) ? new byte[0] : Encoding.UTF8.GetBytes(ns);
            var payload = new MemoryStream();
            // The XML is written after room for header and namespace, so one buffer holds the
            // whole frame.
            payload.Position = HeaderLength + nsBytes.Length;
            var compressed = EvbelioCommandHelper.WriteCommandToStream(xml, payload);
            var frame = payload.GetBuffer();
            var length = (int)payload.Length;
            // The payload length excludes header and namespace, e.g. 14 header, 5 namespace and
            // 100 XML bytes give a stream length of 119 and a payload length of 100.
            WriteHeader(frame, type, compressed ? CompressedFlag : (byte)0, Address, destination, number, nsBytes.Length, length - HeaderLength - nsBytes.Length);
            Buffer.BlockCopy(nsBytes, 0, frame, HeaderLength, nsBytes.Length);
            return WriteFrameAsync(frame, length);
        }

        private async Task WriteFrameAsync(byte[] frame, int length)
        {
            // Once disconnected, every write fails with IOException before waiting for the lock.
            if (_disconnected != 0)
                throw new IOException($"{this} - The connection is closed.");

            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await Connection.Stream.WriteAsync(frame, 0, length).ConfigureAwait(false);
                await Connection.Stream.FlushAsync().ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private static void WriteHeader(byte[] frame, BlockType type, byte flags, EvbelioAddress source, EvbelioAddress destination, int number, int nsLength, int payloadLength)
        {
            // Sizes that do not fit their header fields throw instead of being cut short.
            if (nsLength > byte.MaxValue || payloadLength > MaxPayloadLength)
                throw new InvalidOperationException($"A block holds at most {byte.MaxValue} namespace and {MaxPayloadLength} data bytes.");

            frame[0] = (byte)type;
            frame[1] = flags;
            // Addresses take two bytes, high byte first: 0x1234 becomes 0x12 0x34.
            frame[2] = (byte)(source.Address >> 8);
            frame[3] = (byte)source.Address;
            frame[4] = (byte)(destination.Address >> 8);
            frame[5] = (byte)destination.Address;
            frame[6] = (byte)(number >> 24);
            frame[7] = (byte)(number >> 16);
            frame[8] = (byte)(number >> 8);
            frame[9] = (byte)number;
            frame[10] = (byte)nsLength;
            frame[11] = (byte)(payloadLength >> 16);
            frame[12] = (byte)(payloadLength >> 8);
            frame[13] = (byte)payloadLength;
        }

        private static ushort ReadUInt16(byte[] header, int offset) => (ushort)((header[offset] << 8) | header[offset + 1]);

        /// <summary>
        /// Fills the whole buffer from a stream that may return fewer bytes per call; false when
        /// the stream ends first, and an empty buffer returns true without reading.
        /// </summary>
        private static bool Read(Stream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }

            return true;
        }

        private static XmlElement ReadXml(byte flags, byte[] payload, string ns)
        {
            Stream stream = new MemoryStream(payload);
            // The payload is inflated with Deflate before parsing only when CompressedFlag is set.
            if ((flags & CompressedFlag) != 0)
                stream = new DeflateStream(stream, CompressionMode.Decompress);
            return EvbelioCommandHelper.GetXmlFromData(stream, ns);
        }
    }
}
