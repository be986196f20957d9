/*
 * Splits the command line at "--args" in any case and parses only the part before it into Options.
 * On success it runs a WPF application whose main window opens at startup, and a parse error exits
 * with 1. Run stores the launcher, sets up log4net and the log configuration singleton, and hooks
 * both unhandled-exception events before the application starts.
 */
using System;
using System.Linq;
using System.Windows;
using CommandLine;
using log4net;
using Welneza.Common.Utility.Extensions;
using Welneza.Common.Utility.Helpers;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Logging;

namespace Welneza.Rpc.Deployment.Bootstrapper4
{
    /// <summary>
    /// Starts the bootstrapper: its own options before "--args", the instance's after it.
    /// </summary>
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The launcher an instance is given with "-l"; null means this bootstrapper.
        /// </summary>
        public static string Launcher { get; private set; }

        /// <summary>
        /// WPF needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // A negative index parses all arguments; for "-i --args x" only "-i" is parsed.
            var argsIndex = args.IndexOf(a => "--args".Equals(a, StringComparison.OrdinalIgnoreCase));
            var ownArgs = argsIndex < 0 ? args : args.Take(argsIndex).ToArray();
            return Parser.Default.ParseArguments<Options>(ownArgs).MapResult(Run, errors => 1);
        }

        private static int Run(Options options)
        {
            Launcher = options.Launcher;
            Log4NetHelper.Initialize(options.Debug);
            Factory.SetSingleton<ILogConfiguration>(() => new Configuration.LogConfiguration());
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Log.Fatal("Unhandled exception.", e.ExceptionObject as Exception);
            // Closing the main window ends Run, and so Main, whatever other windows are open.
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            application.DispatcherUnhandledException += (s, e) => Log.Error("Unhandled exception.", e.Exception);
            application.Startup += (s, e) => new MainWindow(options.Interactive, options.Reset).Show();
            // The application's exit code becomes the process's exit code.
            return application.Run();
        }

        public class Options
        {
            [Option('i', "interactive", HelpText = "Show the installations instead of starting the remembered one.")]
            public bool Interactive { get; set; }

            [Option('r', "reset", HelpText = "Forget the configuration and delete all downloaded installations.")]
            public bool Reset { get; set; }

            [Option('l', "launcher", HelpText = "The launcher passed on to the started installation.")]
            public string Launcher { get; set; }

            [Option('d', "debug", HelpText = "Log everything, also to a console.")]
            public bool Debug { get; set; }
        }
    }
}
