/*
 * Unit tests for the protocol's building blocks: a byte buffer with a namespace header before its
 * data, command XML helpers that write, compress and parse typed attributes, an async lock,
 * byte-rate throttles, subscription period arithmetic, XML enum names and a telemetry initializer.
 * Each test builds its objects directly and asserts on their results. Only the throttle test
 * depends on wall-clock timing, and the telemetry test also creates a second AppDomain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Common.Net45;
using Welneza.Evbelio.Protocol.Protocol;
using Welneza.Evbelio.Protocol.Utility;
using Welneza.Rpc.Xml;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class EvbelioTests
    {
        [Fact]
        public void BufferIsAListOverItsData()
        {
            // The list view covers only the 4 data bytes; the underlying array also holds a header
            // and the namespace. With "ns" the data starts at offset 16 and the namespace bytes
            // are read from offset 14 for NamespaceLength bytes. Indexer, IndexOf and ToArray all
            // work relative to the data, so buffer[2] is the third data byte.
            var buffer = new EvbelioBuffer("ns", 4);
            buffer[0] = 7;
            buffer[2] = 9;

            Assert.Equal(16, buffer.DataOffset);
            Assert.Equal(4, buffer.Count);
            Assert.Equal(2, buffer.IndexOf(9));
            Assert.Equal(9, buffer[buffer.IndexOf(9)]);
            Assert.True(buffer.Contains(7));
            Assert.Equal(-1, buffer.IndexOf(5));
            Assert.Equal(new byte[] { 7, 0, 9, 0 }, buffer.ToArray());
            Assert.Equal("ns", Encoding.UTF8.GetString(buffer.GetBuffer(), 14, buffer.NamespaceLength));
            // The list has a fixed size, so Add is not supported.
            Assert.Throws<NotSupportedException>(() => buffer.Add(1));
        }

        /// <summary>
        /// PerStream has an XML name that differs from its member name, so the round trip below
        /// covers enum attributes carrying XmlEnum names.
        /// </summary>
        private enum Mode
        {
            [System.Xml.Serialization.XmlEnum("per-stream")] PerStream,
            Plain
        }

        [Fact]
        public void CommandXmlIsWrittenReadAndDeflated()
        {
            var id = Guid.NewGuid();
            // This command is created with true as its third argument, and WriteCommandToStream
            // returns true for it with output that must be inflated; the Ping command below,
            // created without it, returns false and writes plain XML.
            var command = EvbelioCommandHelper.CreateCommand("Transfer", "Files", true);
            EvbelioCommandHelper.AddAttribute(command, "id", id);
            EvbelioCommandHelper.AddAttribute(command, "mode", Mode.PerStream);
            EvbelioCommandHelper.AddAttribute(command, "timeout", TimeSpan.FromSeconds(90));
            EvbelioCommandHelper.AddAttribute(command, "at", new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), XmlDateTimeSerializationMode.Utc);
            EvbelioCommandHelper.AddAttribute(command, "ip", IPAddress.Loopback);
            EvbelioCommandHelper.AddAttribute(command, "data", new byte[] { 1, 2, 3 });
            EvbelioCommandHelper.AddAttribute(command, "to", EvbelioAddress.PortalServer);
            EvbelioCommandHelper.AddElement(command, "file").SetAttribute("name", "a.txt");

            var stream = new MemoryStream();
            Assert.True(EvbelioCommandHelper.WriteCommandToStream(command, stream));
            stream.Position = 0;
            // The namespace passed here matches the one the command was created with.
            var read = EvbelioCommandHelper.GetXmlFromData(new DeflateStream(stream, CompressionMode.Decompress), "Files");

            Assert.Equal("Transfer", read.Name);
            Assert.Equal("Files", EvbelioCommandHelper.GetNamespace(read));
            Assert.Equal(id, EvbelioCommandHelper.GetGuidFromNode(read, "id"));
            Assert.Equal(Mode.PerStream, EvbelioCommandHelper.GetEnumFromNode(read, "mode", Mode.Plain));
            // Absent attributes fall back: the enum reader returns the given default and the
            // portal address reader returns DontRoute.
            Assert.Equal(Mode.Plain, EvbelioCommandHelper.GetEnumFromNode(read, "missing", Mode.Plain));
            Assert.Equal(TimeSpan.FromSeconds(90), EvbelioCommandHelper.GetTimeSpanFromNode(read, "timeout"));
            // A value written in Utc mode and read back in Utc mode keeps its hour of 10.
            Assert.Equal(10, EvbelioCommandHelper.GetDateTimeFromNode(read, "at", XmlDateTimeSerializationMode.Utc).Value.Hour);
            Assert.Equal(IPAddress.Loopback, EvbelioCommandHelper.GetIpAddressFromNode(read, "ip"));
            Assert.Equal(new byte[] { 1, 2, 3 }, EvbelioCommandHelper.GetBinaryFromNode(read, "data"));
            Assert.Equal(EvbelioAddress.PortalServer, EvbelioCommandHelper.GetPortalAddressFromNode(read, "to"));
            Assert.Equal(EvbelioAddress.DontRoute, EvbelioCommandHelper.GetPortalAddressFromNode(read, "missing"));
            Assert.Equal("a.txt", EvbelioCommandHelper.GetStringFromNode(EvbelioCommandHelper.GetChildElementFromNode(read, "file"), "name"));

            var plain = new MemoryStream();
            Assert.False(EvbelioCommandHelper.WriteCommandToStream(EvbelioCommandHelper.CreateCommand("Ping"), plain));
            // A command with no attributes or children is written as a self-closing element.
            Assert.Equal("<Ping />", Encoding.UTF8.GetString(plain.ToArray()));
        }

        [Fact]
        public async Task AsyncLockIsHeldAcrossAwait()
        {
            using (var asyncLock = new AsyncLock())
            {
                var handle = await asyncLock.LockAsync();
                // Yielding before the checks shows that the lock stays held across an await.
                await Task.Yield();
                Assert.True(asyncLock.IsLocked);
                await Assert.ThrowsAsync<TimeoutException>(() => asyncLock.LockAsync(TimeSpan.FromMilliseconds(50)));
                // With false as the second argument a timed-out wait returns null instead of
                // throwing TimeoutException.
                Assert.Null(await asyncLock.LockAsync(TimeSpan.FromMilliseconds(50), false));
                using (var cancellation = new CancellationTokenSource(50))
                {
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => asyncLock.LockAsync(cancellation.Token));
                }

                // A waiter queued while the lock is held completes once the first handle is
                // disposed, and disposing its own handle leaves the lock free.
                var waiting = asyncLock.LockAsync(TimeSpan.FromSeconds(5));
                handle.Dispose();
                (await waiting).Dispose();
                Assert.False(asyncLock.IsLocked);
            }
        }

        [Fact]
        public async Task ThrottlesLimitTheByteRate()
        {
            // Ten calls of 1000 bytes move 10,000 bytes: about 0.25 s at 40,000 bytes per second
            // and about 0.5 s at 20,000. The combined throttle should follow the slower limit, so
            // its time ratio to the fast one is near 2, and the 1.5 to 3 range absorbs timer
            // jitter.
            async Task<double> MeasureAsync(IThrottle throttle)
            {
                var watch = Stopwatch.StartNew();
                for (var i = 0; i < 10; i++)
                    await throttle.ThrottleAsync(1000, CancellationToken.None);
                return watch.Elapsed.TotalSeconds;
            }

            var fast = new Throttle { ThrottleBytesPerSec = 40000 };
            var slow = new Throttle { ThrottleBytesPerSec = 20000 };
            var fastSeconds = await MeasureAsync(fast);
            var combinedSeconds = await MeasureAsync(CombinedThrottle.Create(new Throttle { ThrottleBytesPerSec = 40000 }, slow));

            Assert.InRange(combinedSeconds / fastSeconds, 1.5, 3);
            // Create with a null part returns the other throttle itself rather than a wrapper.
            Assert.Same(slow, CombinedThrottle.Create(null, slow));
            // Auto throttling temporarily replaces the rate with 5000, and disabling it restores
            // the configured 20000.
            slow.EnableAutoThrottle(5000);
            Assert.Equal(5000, slow.ThrottleBytesPerSec);
            slow.DisableAutoThrottle();
            Assert.Equal(20000, slow.ThrottleBytesPerSec);
            // A Throttle with no rate set does not delay: ten calls finish in under 0.1 s.
            Assert.True((await MeasureAsync(new Throttle())) < 0.1);
        }

        [Fact]
        public void SubscriptionEndsAndLogonResultsUseTheirNames()
        {
            // The expected ends fall on the last day of the end month when the start day does not
            // exist in it, including a leap-year February.
            Assert.Equal(new DateTime(2021, 2, 28), SubscriptionPeriodType.Month18.GetDateSubscriptionPeriod(new DateTime(2019, 8, 31)));
            Assert.Equal(new DateTime(2024, 2, 29), SubscriptionPeriodType.Month.GetDateSubscriptionPeriod(new DateTime(2024, 1, 31)));
            // EnumToXml writes the hyphenated XML name; XmlToEnum accepts either that name or the
            // member name and returns the given default for any other text.
            Assert.Equal("invalid-credentials", XmlSerializerHelper.EnumToXml(LogonResult.InvalidCredentials));
            Assert.Equal(LogonResult.IncorrectPassword, XmlSerializerHelper.XmlToEnum("incorrect-password", LogonResult.Unknown));
            Assert.Equal(LogonResult.AccountLocked, XmlSerializerHelper.XmlToEnum("AccountLocked", LogonResult.Unknown));
            Assert.Equal(LogonResult.Unknown, XmlSerializerHelper.XmlToEnum("nonsense", LogonResult.Unknown));
        }

        [Fact]
        public void TelemetryInitializerFillsVersionRoleAndNode()
        {
            var telemetry = new RequestTelemetry();
            // The RemoteIP property is expected to become Location.Ip, while a RoleName set
            // beforehand must be kept.
            telemetry.Properties["RemoteIP"] = "127.0.0.2";
            telemetry.Context.Cloud.RoleName = "kept";

            new EvbelioTelemetryInitializer().Initialize(telemetry);

            Assert.False(string.IsNullOrEmpty(telemetry.Context.Component.Version));
            Assert.Equal("kept", telemetry.Context.Cloud.RoleName);
            Assert.Equal(Environment.MachineName, telemetry.Context.GetInternalContext().NodeName);
            Assert.Equal("127.0.0.2", telemetry.Context.Location.Ip);

            // The Rpc initializer is made where no entry assembly is known too.
            var domain = AppDomain.CreateDomain("no-entry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Constructing the initializer is the whole check, since an exception inside
                // DoCallBack fails the test, and Unload in finally removes the domain either way.
                domain.DoCallBack(() => new Welneza.Rpc.Global.Logging.RpcTelemetryInitializer());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
