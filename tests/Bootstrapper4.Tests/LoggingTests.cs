/*
 * Tests the logging layer: nested LogContext scopes, the static Log facade, the console logger and
 * the log4net adapter. A context created with a logger and a level acts as a root, and contexts
 * created without them take level, properties and logger from LogContext.Current. RecordingLogger
 * captures formatted lines, so the tests compare exact output. The static constructor registers a
 * configuration once so the facade has a default level and logger when no context exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Welneza.Common.Utility.Helpers;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Logging;
using Welneza.Rpc.Logging;
using Xunit;
using Log = Welneza.Rpc.Global.Logging.Log;

namespace Bootstrapper4.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Shared because TestLogConfiguration returns it as its only logger, and the facade test
        /// clears and inspects its lines.
        /// </summary>
        private static readonly RecordingLogger FactoryLogger = new RecordingLogger();

        static LoggingTests()
        {
            // As the program registers its configuration for the Log facade.
            Factory.SetSingleton<ILogConfiguration>(() => new TestLogConfiguration());
        }

        private class TestLogConfiguration : ILogConfiguration
        {
            /// <summary>
            /// A Warning default is why Information is disabled when no context is current.
            /// </summary>
            public LogLevel DefaultLogLevel => LogLevel.Warning;

            public System.Collections.Generic.IList<ILogger> Loggers => new ILogger[] { FactoryLogger };
        }

        [Fact]
        public void ContextsCarryLevelsPropertiesOperationsAndDependencies()
        {
            var logger = new RecordingLogger();
            // The root traces at Information and above. The child, created without arguments,
            // inherits that level, so the Verbose trace is dropped, and its properties follow the
            // root's on each line.
            using (var root = new LogContext(logger, LogLevel.Information, true))
            {
                root.Add("user", "jan");
                using (var child = new LogContext())
                {
                    Assert.False(child.IsLogLevelEnabled(LogLevel.Verbose));
                    Assert.True(LogLevel.Warning.IsEnabled());
                    child.Add("step", 2);
                    child.Trace(LogLevel.Verbose, "hidden");
                    using (var operation = child.StartOperation("Import"))
                    {
                        child.Trace(LogLevel.Information, "shown");
                        using (var dependency = child.StartDependency(LogLevel.Information, "SQL", "Select"))
                        {
                            dependency.Success();
                        }

                        operation.Fail("broken");
                        // For the first sub-request the sub correlation vector is the operation's
                        // vector with ".1" appended.
                        Assert.Equal(operation.CorrelationVector + ".1", operation.RequestSubCorrelationVector());
                    }
                }

                // Children keep what their ancestors carry and what they set themselves.
                var user = new KeyValuePair<string, string>("user", "jan");
                // A context given only a level still carries the root's properties.
                using (var strict = new LogContext(LogLevel.Information))
                {
                    Assert.Contains(user, strict);
                }

                using (new LogContext())
                using (var inner = new LogContext())
                {
                    // The inner user overrides the ancestors', and EffectiveUser reports it while
                    // the inherited property stays visible.
                    inner.User = "piet";
                    inner.Add("stage", "b");
                    Assert.Contains(user, inner);
                    Assert.Equal("piet", inner.EffectiveUser);
                }

                root.Exception(LogLevel.Error, "failed", new InvalidOperationException("no"));
            }

            // Disposing every context restores the chain, leaving no current context.
            Assert.Null(LogContext.Current);
            // Only the Information trace, the dependency and operation outcomes and the exception
            // reach the logger; the Verbose trace does not.
            Assert.Equal(new[] { "Information shown user=jan,step=2", "dependency SQL:Select: success", "operation Import: fail", "Error failed: no user=jan" }, logger.Lines);
        }

        [Fact]
        public void LogFacadeUsesTheRegisteredConfigurationWithoutContext()
        {
            // Cleared because the shared logger keeps lines from earlier use.
            FactoryLogger.Lines.Clear();

            // With no current context the facade uses the registered Warning default: the
            // Information trace is dropped, the Error trace is kept with a NullContextId marker,
            // and a warning about the missing context is also logged.
            Log.Trace(LogLevel.Information, "filtered");
            Log.Trace(LogLevel.Error, "kept");
            Assert.False(LogLevel.Information.IsEnabled());

            Assert.Contains(FactoryLogger.Lines, l => l.StartsWith("Error kept NullContextId="));
            Assert.Contains(FactoryLogger.Lines, l => l.StartsWith("Warning : LogContext.Current was null"));
            Assert.DoesNotContain(FactoryLogger.Lines, l => l.Contains("filtered"));
        }

        [Fact]
        public void ConsoleLoggerWritesMessagesAndOutcomes()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is process-wide, so it is restored in finally.
            Console.SetOut(output);
            try
            {
                using (var context = new LogContext(new ConsoleLogger(), LogLevel.Information, true))
                using (var operation = context.StartOperation("Export"))
                {
                    // Add returns the context, so the trace can be chained.
                    context.Add("file", "a.zip").Trace(LogLevel.Warning, "slow");
                    operation.Success();
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            // The expected order is start, message, properties, then the finish line with duration
            // and outcome.
            var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("Starting operation: Export", lines[0]);
            Assert.Equal("slow (Warning)", lines[1]);
            Assert.Equal("- Properties: file: 'a.zip'", lines[2]);
            Assert.StartsWith("Finished operation: Export in ", lines[3]);
            Assert.EndsWith("(result: success, code: ok)", lines[3]);
        }

        [Fact]
        public void Log4NetIsSetUpAndItsLevelChanged()
        {
            const string configuration = @"<log4net><appender name='Memory' type='log4net.Appender.MemoryAppender' />
<root><level value='INFO' /><appender-ref ref='Memory' /></root></log4net>";
            // The configuration puts a MemoryAppender on the root at INFO.
            Log4NetHelper.Initialize(false, new MemoryStream(Encoding.UTF8.GetBytes(configuration)));
            var memory = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<MemoryAppender>().Single();

            // The context allows Verbose, so filtering comes from log4net. INFO drops the debug
            // text, and after the switch to ERROR the warning is dropped while the error is kept,
            // with its exception written as a separate "- Exception:" event. INFO is restored
            // afterwards for later tests.
            using (var context = new LogContext(new Log4NetLogger(), LogLevel.Verbose, true))
            {
                context.Trace(LogLevel.Verbose, "debug text");
                context.Trace(LogLevel.Information, "info text");
                Log4NetHelper.SetGlobalLogLevel("ERROR");
                context.Trace(LogLevel.Warning, "warning text");
                context.Exception(LogLevel.Error, "error text", new InvalidOperationException("no"));
                Log4NetHelper.SetGlobalLogLevel("INFO");
            }

            // Filtering by logger name ignores events from other loggers in the same repository.
            var messages = memory.GetEvents().Where(e => e.LoggerName == typeof(Log4NetLogger).FullName).Select(e => e.RenderedMessage).ToList();
            Assert.Equal(new[] { "info text", "error text", "- Exception:" }, messages);
            Assert.Contains("MemoryAppender", new Log4NetLogger().ToString());
        }
    }
}
