/*
 * Configures log4net for the process and then keeps rolled log files pruned. Initialize publishes
 * the entry assembly's folder as the global BaseDir property. It then tries configuration sources
 * in turn: a supplied stream, the executable's .config file, an App.config embedded in the entry
 * assembly, and finally log4net's default configuration. With forceDebugLogging it also attaches a
 * console, adds a colored console appender and lowers logging to DEBUG. Initialize sets the _log
 * field that CleanLogFiles and DeleteFile write to, and schedules CleanLogFiles hourly.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Welneza.Common.Utility.Helpers
{
    public static class Log4NetHelper
    {
        #region Fields

        private static ILog _log;

        private static IDisposable _consoleHandle;
        #endregion Fields

        #region Methods

        public static void Initialize(bool forceDebugLogging, Stream logInitStream = null)
        {
            // Set before any configuration is loaded so that configuration can refer to BaseDir;
            // UriBuilder.Path plus unescaping turns the CodeBase URI into a file path, e.g. %20
            // back to a space.
            log4net.GlobalContext.Properties["BaseDir"] = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(AssemblyHelper.GetEntryAssembly().CodeBase).Path));

            // Each source is tried only if the previous ones left log4net unconfigured; a null
            // stream skips straight to the config file.
            bool loaded = logInitStream != null && LoadConfigFromStream(logInitStream);
            if(!loaded) { loaded = LoadConfigFromConfigFile(); }
            if(!loaded) { loaded = LoadConfigFromAppResource(); }
            if(!loaded) { XmlConfigurator.Configure(); }

            if(forceDebugLogging)
            {
                var root = ((Hierarchy)LogManager.GetRepository()).Root;

                try
                {
                    // Attached once per process; the handle stays in a private static field, so
                    // the console remains for the process lifetime and later calls don't attach
                    // again.
                    if(_consoleHandle == null)
                    {
                        _consoleHandle = ConsoleHelper.AttachToConsole();
                    }
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch(Exception) { }

                // Skips adding a second colored console appender when configuration or an earlier
                // call already put one on the root logger.
                if(root != null && !root.Appenders.OfType<ColoredConsoleAppender>().Any())
                {
                    var consoleAppender = new ColoredConsoleAppender();
                    consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors { ForeColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity, Level = Level.Error });
                    // Color flags mix like RGB: green plus red shows yellow for warnings, and all
                    // three show white for info.
                    consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors { ForeColor = ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity, Level = Level.Warn });
                    consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors { ForeColor = ColoredConsoleAppender.Colors.Blue | ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity, Level = Level.Info });
                    consoleAppender.AddMapping(new ColoredConsoleAppender.LevelColors { ForeColor = ColoredConsoleAppender.Colors.Green | ColoredConsoleAppender.Colors.HighIntensity, Level = Level.Debug });
                    consoleAppender.Layout = new log4net.Layout.PatternLayout("%date{HH:mm:ss,fff} [%2thread] %message%newline");
                    // ActivateOptions applies the mappings and layout, and the appender must be
                    // activated before it is added and used.
                    consoleAppender.ActivateOptions();
                    root.AddAppender(consoleAppender);
                }

                // Runs after the appender is added so DEBUG events reach the console as well as
                // the configured appenders.
                SetGlobalLogLevel("DEBUG");
            }

            _log = LogManager.GetLogger(typeof( Log4NetHelper ));
            var assembly = AssemblyHelper.GetEntryAssembly();
            _log.Info("- Codebase: " + assembly.CodeBase);
            _log.Info($"- Version: {assembly.GetName().Version}");
            _log.Info("- Working directory: " + Environment.CurrentDirectory);
            _log.Info("- Arguments: " + String.Join(" ", Environment.GetCommandLineArgs()));
            // Schedules CleanLogFiles with a one-hour interval through WorkerTask; a failing run
            // logs only the exception message.
            WorkerTask.RunWorkerWithInterval(TimeSpan.FromHours(1), CleanLogFiles, exc => _log.Error(exc.Message), false, true);
        }


        private static bool LoadConfigFromConfigFile()
        {
            // The main module path plus .config, e.g. tool.exe becomes tool.exe.config.
            string filePath = Process.GetCurrentProcess().MainModule.FileName + ".config";
            if(!File.Exists(filePath))
                return false;

            using(FileStream stream = File.OpenRead(filePath))
                return LoadConfigFromStream(stream);
        }


        private static bool LoadConfigFromAppResource()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            // A null entry assembly or a missing resource gives a null stream, which
            // LoadConfigFromStream turns into false; for an assembly named Tool the resource is
            // Tool.App.config.
            using(Stream stream = assembly?.GetManifestResourceStream(assembly.GetName().Name + ".App.config"))
                return LoadConfigFromStream(stream);
        }


        private static bool LoadConfigFromStream(Stream stream)
        {
            if(stream == null) { return false; }
            // Once the default repository is configured, further loads throw instead of returning
            // false, so a second Initialize reaching this point fails.
            if(LogManager.GetRepository().Configured) { throw new InvalidOperationException("Cannot configure Log4NET multiple times."); }

            try
            {
                XmlConfigurator.Configure(stream);
            }
            catch(Exception)
            {
                return false;
            }

            // Success is judged by the repository's Configured flag, not merely by Configure
            // returning without an exception.
            return LogManager.GetRepository().Configured;
        }


        /// <summary>
        /// Sets each repository's threshold and the level of each logger it already holds, then the
        /// root level of the default repository, looking the level up by name such as DEBUG.
        /// </summary>
        public static void SetGlobalLogLevel(string logLevel)
        {
            foreach(ILoggerRepository repository in LogManager.GetAllRepositories())
            {
                repository.Threshold = repository.LevelMap[logLevel];
                var hierarchy = (Hierarchy)repository;
                // ReSharper disable once PossibleMultipleEnumeration
                foreach(var logger in hierarchy.GetCurrentLoggers().OfType<Logger>())
                {
                    logger.Level = hierarchy.LevelMap[logLevel];
                }
            }

            {
                var hierarchy = (Hierarchy)LogManager.GetRepository();
                hierarchy.Root.Level = hierarchy.LevelMap[logLevel];
            }
        }


        public static void CleanLogFiles()
        {
            // Default of 10 rolled files per appender; a max-log-files setting of 0 or less turns
            // cleaning off.
            var maxLogFiles = 10;
            var maxLogFilesConfigValue = ConfigurationManager.AppSettings["max-log-files"];

            try
            {
                if(!string.IsNullOrEmpty(maxLogFilesConfigValue))
                {
                    // XmlConvert parses culture-independent XML integers; on failure the error is
                    // logged and the default stays.
                    maxLogFiles = XmlConvert.ToInt32(maxLogFilesConfigValue);
                }
            }
            catch(Exception exc)
            {
                if(_log.IsErrorEnabled)
                {
                    _log.Error("Unable to parse 'max-log-files' value (" + maxLogFilesConfigValue + ")", exc);
                }
            }

            if(maxLogFiles > 0)
            {
                foreach(ILoggerRepository repository in LogManager.GetAllRepositories())
                {
                    try
                    {
                        // Only RollingFileAppenders attached to each repository's root logger are
                        // considered.
                        foreach(var appender in ((Hierarchy)repository).Root.Appenders.OfType<RollingFileAppender>())
                        {
                            string appenderFile = appender.File;
                            string fileName = Path.GetFileNameWithoutExtension(appenderFile);
                            string fileExt = Path.GetExtension(appenderFile);
                            // For logs\app.log the filter is app*.log when the extension is kept
                            // last, otherwise app.log*.
                            string filter = appender.PreserveLogFileNameExtension
                                                ? fileName + "*" + fileExt
                                                : fileName + fileExt + "*";
                            string folder = Path.GetDirectoryName(appenderFile);

                            // Files are sorted newest first by last write time; all past the first
                            // maxLogFiles are deleted, and the list is materialized before
                            // deleting.
                            foreach(var fi in new DirectoryInfo(folder).GetFiles(filter).OrderByDescending(fi => fi.LastWriteTimeUtc).Skip(maxLogFiles).ToArray())
                            {
                                DeleteFile(fi);
                            }

                            if(filter.Contains("["))
                            {
                                // The greedy pattern replaces everything from the first '[' to the
                                // last ']' with [*], e.g. svc[7]*.log becomes svc[*]*.log, so
                                // files with any bracketed part that were last written before 14
                                // days ago by local time are removed too.
                                filter = Regex.Replace(filter, @"(\[.*\])", "[*]");

                                foreach(var fi in new DirectoryInfo(folder).GetFiles(filter).Where(fi => fi.LastWriteTime < DateTime.Today.AddDays(-14)).ToArray())
                                {
                                    DeleteFile(fi);
                                }
                            }
                        }
                    }
                    catch(Exception exc)
                    {
                        if(_log.IsWarnEnabled)
                        {
                            _log.Warn("Unable to clean log files (ignored).", exc);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Failures are logged and swallowed so one locked file does not stop the rest of the
        /// cleanup; _log must already be set by Initialize.
        /// </summary>
        private static void DeleteFile(FileInfo fileInfo)
        {
            try
            {
                File.Delete(fileInfo.FullName);
                if(_log.IsDebugEnabled)
                {
                    _log.Debug("Removed '" + fileInfo.FullName + "', because it's obsolete.");
                }
            }
            catch(Exception exc)
            {
                if(_log.IsWarnEnabled)
                {
                    _log.Warn("Unable to delete '" + fileInfo.FullName + "' (ignored).", exc);
                }
            }
        }
        #endregion Methods
    }
}
