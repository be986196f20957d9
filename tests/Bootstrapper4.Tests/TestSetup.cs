/*
 * Provides shared helpers for the tests. TestFiles hands out fresh scratch folders, and
 * RecordingLogger turns every log call into one text line that tests compare with expected
 * strings. All lines go through one locked Add, and each operation or dependency the logger starts
 * writes its outcome back into the same list when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welneza.Rpc.Logging;
using Xunit;

// Much of the library keeps process-wide state (log context, factory, translator).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bootstrapper4.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // The GUID in N format gives each call its own folder, so separate tests do not share
            // files.
            var folder = Path.Combine(Path.GetTempPath(), "Bootstrapper4.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Keeps a line for each trace and each operation or dependency outcome.
    /// </summary>
    internal class RecordingLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public LogLevel? LogFilter { get; set; }

        /// <summary>
        /// Properties are joined as key=value pairs, and with none TrimEnd drops the trailing
        /// space, so Trace(Error, "Saved", empty) gives "Error Saved". properties must not be null,
        /// since Select runs over it.
        /// </summary>
        public void Trace(LogLevel logLevel, string message, IDictionary<string, string> properties) =>
            Add($"{logLevel} {message} {string.Join(",", properties.Select(p => p.Key + "=" + p.Value))}".TrimEnd());

        public void Event(LogLevel logLevel, string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics) => Add("event " + eventName);

        public void Exception(LogLevel logLevel, string message, Exception exc, IDictionary<string, string> properties, IDictionary<string, double> metrics) =>
            Add($"{logLevel} {message}: {exc.Message} {string.Join(",", properties.Select(p => p.Key + "=" + p.Value))}".TrimEnd());

        /// <summary>
        /// Duration and result are ignored: the line records only the name and the outcome, for
        /// example "operation WCF:IEcho/Echo: success".
        /// </summary>
        public ILoggerOperation StartOperation(ILogOperation logOperation) => new Operation(this, "operation " + logOperation.OperationName);

        public ILoggerOperation StartDependency(ILogDependency logDependency) => new Operation(this, $"dependency {logDependency.Type}:{logDependency.Name}");

        public void Flush()
        {
        }

        private void Add(string line)
        {
            // Locks the list so that log calls arriving on different threads cannot corrupt it.
            lock (Lines)
            {
                Lines.Add(line);
            }
        }

        private class Operation : ILoggerOperation
        {
            private readonly RecordingLogger _logger;
            private readonly string _name;

            public Operation(RecordingLogger logger, string name)
            {
                _logger = logger;
                _name = name;
            }

            public void Fail(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null) => _logger.Add(_name + ": fail");

            public void Success(long durationMs, string result, IDictionary<string, double> extraMetrics = null, IDictionary<string, object> extraProperties = null) => _logger.Add(_name + ": success");
        }
    }
}
