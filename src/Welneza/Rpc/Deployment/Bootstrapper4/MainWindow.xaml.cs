using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using Welneza.Common.Utility.Extensions;
using Welneza.Rpc.Deployment.Bootstrapper4.Configuration;
using Welneza.Rpc.Deployment.Bootstrapper4.Proxy;
using Welneza.Rpc.Deployment.Interface.Model;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Wcf.Client;
using Welneza.Common.Wpf.Commands;
using Welneza.Common.Utility.Async;

namespace Welneza.Rpc.Deployment.Bootstrapper4
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow
    {
        private const string LaunchFile = "Launch.txt";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Discovery _discovery = new Discovery(typeof(Interface.IWcfLauncher));
        private readonly MainWindowModel _model;
        private readonly object _sync = new object();
        private bool _closing;
        private readonly ILogConfiguration _logConfiguration = new Configuration.LogConfiguration();
        private readonly IEnumerable<IEndpointBehavior> _behaviors;

        /// <summary>
        /// Each installation is extracted into a subdirectory here, named by its InstanceSha.
        /// </summary>
        private string InstanceDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evbelio\\Bootstrapper");

        public ICommand ScanServerCommand { get; }

        public ICommand ExecuteCommand { get; }

        public MainWindow(bool isInteractive, bool isReset)
        {
            // The commands are created before InitializeComponent so that the XAML bindings find
            // them. _model is null-checked because CanExecute may be queried before _model is
            // assigned.
            ScanServerCommand = new AsyncCommand(ct => AddAgentAsync(_model.GetManualServer(), ct), () => _model?.GetManualServer() != null);
            ExecuteCommand = new AsyncCommand(ct => OpenInstanceAsync(_model.SelectedInstance, ct), () => _model?.SelectedInstance != null);
            InitializeComponent();
            _behaviors = new List<IEndpointBehavior> { new WcfLoggingBehavior(() => new LogContext(_logConfiguration)) };
            // The XAML must supply a MainWindowModel as DataContext, or this cast throws.
            _model = (MainWindowModel)DataContext;
            if (isReset)
            {
                // A reset deletes every launched installation, because every Launch.txt is older
                // than "now". Installations without Launch.txt are kept.
                MainWindowModel.DeleteConfiguration();
                ClearOldInstallations(DateTime.UtcNow);
            }

            _model.LoadConfiguration();
            // Holding Alt during startup forces interactive mode, so no preferred instance is
            // started automatically.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                isInteractive = true;
            }
            // With no preferred instance configured there is nothing to auto-start, so the window
            // stays interactive.
            _model.IsInteractive = isInteractive || string.IsNullOrEmpty(_model.Configuration.Default?.Instance);

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            Closed += (s, e) =>
            {
                _discovery.Dispose();
                _model.SaveConfiguration();
                // On close, installations whose last launch is more than a month old are removed.
                ClearOldInstallations(DateTime.UtcNow.AddMonths(-1));
            };

            ScanDefaultServerAsync().IgnoreTask();
        }

        /// <summary>
        /// Only subdirectories containing Launch.txt are considered, and its last write time is the
        /// last launch. A directory that fails to delete is logged and skipped, and the sweep
        /// continues.
        /// </summary>
        private void ClearOldInstallations(DateTime expirationUtc)
        {
            var directory = new DirectoryInfo(InstanceDirectory);
            if (!directory.Exists)
            {
                return;
            }

            foreach (var subDirectory in directory.GetDirectories())
            {
                var launchFile = subDirectory.GetFiles(LaunchFile).FirstOrDefault();
                if ((launchFile != null) && (launchFile.LastWriteTimeUtc < expirationUtc))
                {
                    try
                    {
                        if (Log.IsInfoEnabled)
                        {
                            Log.Info("Deleting expired instance in '" + subDirectory.FullName + "'.");
                        }
                        Directory.Delete(subDirectory.FullName, true);
                    }
                    catch (Exception e)
                    {
                        if (Log.IsWarnEnabled)
                        {
                            Log.Warn("Unable to delete expired instance in '" + subDirectory.FullName + "'.", e);
                        }
                    }
                }
            }
        }

        private async Task ScanDefaultServerAsync()
        {
            try
            {
                var defaultServer = _model.Configuration.Default?.Server;
                if (defaultServer != null)
                {
                    UpdateStatus("Establishing connection to RPC server...");
                    // This loop makes up to 10 passes. It stops early only when the window closes
                    // because a preferred instance was started, or when the user switches to
                    // interactive mode. Repeated passes add no duplicate rows, because instances
                    // are de-duplicated by InstanceSha.
                    for (var connectAttempts = 0; connectAttempts < 10; connectAttempts++)
                    {
                        // Add agent must retry connecting, as we need to display agents as soon as possible -> don't pass cancellationToken from discovery to add agent
                        await AddAgentAsync(defaultServer, CancellationToken.None).ConfigureAwait(true);
                        if (_closing)
                        {
                            return;
                        }

                        if (_model.IsInteractive)
                        {
                            break;
                        }
                    }
                }

                if (!_closing)
                {
                    // Once auto-start has not happened, the window always becomes interactive and
                    // falls back to network discovery.
                    _model.IsInteractive = true;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    UpdateStatus("Scanning for available installations...");
                    _discovery.AgentFound += OnDiscoveryAgentFound;
                    // Discovery runs continuously: the first scan lasts 10 seconds, and each
                    // finished scan starts another of 5 seconds.
                    _discovery.ScanFinished += (s, e) =>
                    {
                        UpdateStatus("Scanning for available installations...");
                        _discovery.StartScan(TimeSpan.FromSeconds(5));
                    };
                    _discovery.StartScan(TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Exception while establishing connection", e);
                }

                throw;
            }
        }

        /// <summary>
        /// The identifier must resolve to a direct child of the instance directory. For example,
        /// "..\x" or "a\b" throws. The trailing separator is trimmed so the base path compares
        /// equal to GetDirectoryName of the child.
        /// </summary>
        private string GetInstancePath(string instanceId)
        {
            var baseDirectory = Path.GetFullPath(InstanceDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var path = Path.GetFullPath(Path.Combine(baseDirectory, instanceId));
            if (!string.Equals(Path.GetDirectoryName(path), baseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid instance identifier '" + instanceId + "'.", nameof(instanceId));
            }

            return path;
        }

        /// <summary>
        /// Launch.txt is written only after a successful start. An extracted but never-launched
        /// instance therefore counts as not downloaded and is fetched again.
        /// </summary>
        private bool CheckInstanceIsDownloaded(string instanceId)
        {
            string directory = GetInstancePath(instanceId);
            return Directory.Exists(directory) && new DirectoryInfo(directory).GetFiles(LaunchFile).Any();
        }

        private void OnDiscoveryAgentFound(object sender, Discovery.DiscoveryEventArgs args)
        {
            // Marshal onto the UI thread before touching the model or the status text.
            Dispatcher.InvokeAsync(() =>
            {
                if (Log.IsInfoEnabled)
                {
                    Log.Info($"Found deployment server on {args.EndpointAddress}.");
                }

                TryAddAgentAsync(() => new LauncherProxy(args.EndpointAddress, _logConfiguration, _behaviors), CancellationToken.None).IgnoreTask();
            });
        }

        private async Task AddAgentAsync(Server server, CancellationToken cancellationToken)
        {
            if (!Uri.TryCreate($"net.tcp://{server.Hostname}:{(server.Port > 0 ? server.Port : Server.DefaultPort)}/WcfLauncher", UriKind.Absolute, out var uri))
            {
                return;
            }

           await TryAddAgentAsync(() => new LauncherProxy(uri, _logConfiguration, _behaviors), cancellationToken).ConfigureAwait(true);
        }

        /// <summary>
        /// A factory is passed so that the readiness check and the listing each create and dispose
        /// their own proxy.
        /// </summary>
        private async Task TryAddAgentAsync(Func<LauncherProxy> createProxy, CancellationToken cancellationToken)
        {
            if (await CheckIfServerIsReadyAsync(createProxy, cancellationToken).ConfigureAwait(true))
            {
               await AddAgentAsync(createProxy, cancellationToken).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Returns true only when the server reports an empty reason. A non-empty reason makes
        /// interactive mode give up. Otherwise it polls every 30 seconds until the server is ready
        /// or the token is cancelled. With CancellationToken.None, this polling has no upper bound.
        /// </summary>
        private async Task<bool> CheckIfServerIsReadyAsync(Func<LauncherProxy> createProxy, CancellationToken cancellationToken)
        {
            // Launcher may be still initializing pipelines (eg. RPC bootstrap), so we must wait for service to be ready first.
            // UI won't freeze if 10 servers are no longer responding if async methods are used to access agent asynchronously (like await client.ServiceReadyAsync() ...)
            var firstRun = true;
            var waiting = false;
            using (var proxy = createProxy())
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Wait 30 seconds before checking again if service is ready, while the server reports that it is still initializing.
                        if (!firstRun)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken).ConfigureAwait(true);
                        }

                        firstRun = false;
                        var reason = await proxy.ServiceReadyAsync().WithCancellationAsync(cancellationToken).ConfigureAwait(true);
                        if (!string.IsNullOrEmpty(reason))
                        {
                            if (_model.IsInteractive)
                            {
                                UpdateStatus($"{reason} (ignoring it...)");
                                return false;
                            }

                            waiting = true;
                            UpdateStatus($"{reason} (waiting for completion...)");
                            continue;
                        }

                        return true;
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }
                    catch (Exception e)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error($"Unable to retrieve state from '{proxy.EndpointAddress}'", e);
                        }

                        // Once the server has reported that it is initializing, communication
                        // errors keep the polling going instead of failing.
                        if (!waiting)
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lists the server's instances into the model, and in non-interactive mode starts the
        /// preferred one. Any failure is logged and swallowed, and the server is then not
        /// remembered.
        /// </summary>
        private async Task AddAgentAsync(Func<LauncherProxy> createProxy, CancellationToken cancellationToken)
        {
            using (var proxy = createProxy())
            {
                try
                {
                    var serverInfo = await proxy.GetServerInfoAsync().WithCancellationAsync(cancellationToken).ConfigureAwait(true);
                    var instances = await proxy.GetInstancesAsync().WithCancellationAsync(cancellationToken).ConfigureAwait(true);
                    foreach (var instance in instances)
                    {
                        var isDownloaded = CheckInstanceIsDownloaded(instance.Id);
                        var instanceData = new Instance(proxy.EndpointAddress, serverInfo.Id, serverInfo.Description, instance.Id, instance.Description, instance.IsActual, isDownloaded);
                        lock (_sync)
                        {
                            // The first agent to report a given InstanceSha wins. Later reports of
                            // the same installation from other agents are skipped.
                            if (_model.Instances.Any(i => i.InstanceSha.Equals(instanceData.InstanceSha, StringComparison.Ordinal)))
                            {
                                continue;
                            }

                            _model.Instances.Add(instanceData);
                        }

                        // Until a preferred instance is found, the first listed instance is
                        // preselected.
                        if (_model.SelectedInstance == null)
                        {
                            _model.SelectedInstance = instanceData;
                        }

                        var preferredInstance = _model.Configuration.Default?.Instance;
                        // The preferred instance is matched by description, case-insensitively,
                        // and only on an instance marked actual. A newer actual build with the
                        // same description is therefore picked up.
                        if (instance.IsActual && !string.IsNullOrEmpty(preferredInstance) && preferredInstance.Equals(instance.Description, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _model.SelectedInstance = instanceData;
                            if (!_model.IsInteractive)
                            {
                                UpdateStatus("Preferred installation found (starting)...");
                                await OpenInstanceAsync(instanceData, cancellationToken).ConfigureAwait(true);
                            }
                        }
                    }

                    var uri = proxy.EndpointAddress.Uri;
                    // The server is remembered only after all of its instances were processed
                    // without error.
                    _model.Configuration.AddServer(new Server { Hostname = uri.DnsSafeHost, Port = uri.Port });
                    // ExecuteCommand's CanExecute depends on SelectedInstance, which may have just
                    // changed.
                    CommandManager.InvalidateRequerySuggested();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error($"Unable to retrieve settings from '{proxy.EndpointAddress}'", e);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: download if needed, start, persist the server and default, then close.
        /// Any failure leaves the window open and only updates the status text.
        /// </summary>
        private async Task OpenInstanceAsync(Instance instance, CancellationToken cancellationToken)
        {
            try
            {
                if (!CheckInstanceIsDownloaded(instance.InstanceSha))
                {
                    await DownloadAndExtractInstanceAsync(instance, cancellationToken).ConfigureAwait(true);
                }

                UpdateStatus("Just a moment, starting...");
                var endpointUri = instance.DeploymentAgentEndpointAddress.Uri.OriginalString;
                RunInstance(instance, new Uri(endpointUri.Substring(0, endpointUri.LastIndexOf("/", StringComparison.Ordinal))));
                var uri = instance.DeploymentAgentEndpointAddress.Uri;
                var server = new Server { Hostname = uri.DnsSafeHost, Port = uri.Port };
                _model.Configuration.AddServer(server);
                // The description is stored rather than the SHA, so the next run selects whichever
                // actual instance carries that description.
                _model.Configuration.Default = new DefaultInstance { Server = server, Instance = instance.InstanceDescription };
                // This is set before Close so that ScanDefaultServerAsync stops after its current
                // await.
                _closing = true;
                Close();
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Unable to download/run instance.", e);
                }
                UpdateStatus("Unable to download/run the requested application.");
            }
        }

        private async Task DownloadAndExtractInstanceAsync(Instance instance, CancellationToken cancellationToken)
        {
            UpdateStatus("Downloading RPC...");
            using (var proxy = new LauncherProxy(instance.DeploymentAgentEndpointAddress, _logConfiguration, _behaviors))
            {
                if (!Directory.Exists(InstanceDirectory))
                {
                    Directory.CreateDirectory(InstanceDirectory);
                }

                var destinationDirectory = GetInstancePath(instance.InstanceSha);
                // A leftover directory can only be a partial or never-launched copy, because
                // downloaded copies are not passed here.
                if (Directory.Exists(destinationDirectory))
                {
                    Directory.Delete(destinationDirectory, true);
                }

                // The archive is downloaded beside the target as "<sha>.zip" and extracted into
                // "<sha>-unzip". It is then moved, so the final path appears only once extraction
                // is complete.
                var downloadFile = destinationDirectory + ".zip";
                try
                {
                    // DownloadInstanceAsync takes no token, so cancellation disposes the proxy to
                    // abort the transfer.
                    using (cancellationToken.Register(() => proxy.Dispose()))
                    using (var responseStream = await proxy.DownloadInstanceAsync(instance.InstanceSha).ConfigureAwait(true))
                    using (var remoteStream = File.Create(downloadFile))
                    {
                        await responseStream.CopyToAsync(remoteStream, 64 * 1024, cancellationToken).ConfigureAwait(true);
                    }

                    UpdateStatus("Decompressing...");
                    var unzipDirectory = destinationDirectory + "-unzip";
                    if (Directory.Exists(unzipDirectory))
                    {
                        Directory.Delete(unzipDirectory, true);
                    }

                    Directory.CreateDirectory(unzipDirectory);
                    // The token only prevents the extraction from starting; an extraction already
                    // running is not interrupted.
                    await Task.Run(() => ZipFile.ExtractToDirectory(downloadFile, unzipDirectory), cancellationToken).ConfigureAwait(true);
                    Directory.Move(unzipDirectory, destinationDirectory);
                    File.Delete(downloadFile);
                }
                catch
                {
                    try
                    {
                        File.Delete(downloadFile);
                    }
                    catch (Exception e)
                    {
                        if (Log.IsWarnEnabled)
                        {
                            Log.Warn("Unable to remove file '" + downloadFile + "' (ignored).", e);
                        }
                    }

                    throw;
                }
            }
        }

        private void RunInstance(Instance instance, Uri baseUri)
        {
            var instanceId = instance.InstanceSha;
            var instanceDirectory = GetInstancePath(instanceId);
            var instanceExe = Path.Combine(instanceDirectory, "AutoRun.cmd");
            // AutoRun.cmd takes precedence; otherwise the first *.exe by name is started.
            if (!File.Exists(instanceExe))
            {
                instanceExe = new DirectoryInfo(instanceDirectory).GetFiles("*.exe").OrderBy(f => f.Name).Select(f => f.FullName).FirstOrDefault();
                if (instanceExe == null)
                {
                    throw new FileNotFoundException("Cannot find executable to start instance '" + instanceId + "'");
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Starting '" + instanceExe + "'.");
            }

            // These variables are set on this process before ProcessStartInfo is built, so the
            // child's copied environment includes them. Values already set by the caller are kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DeploymentGroup")))
            {
                Environment.SetEnvironmentVariable("DeploymentGroup", "bootstrapper");
            }

            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DeploymentUri")))
            {
                Environment.SetEnvironmentVariable("DeploymentUri", baseUri.OriginalString);
            }

            var builder = new StringBuilder();
            builder.Append("-l \"" + (Program.Launcher ?? typeof(Program).Assembly.Location) + "\"");
            var arguments = Environment.GetCommandLineArgs();
            // Everything after "--args" (matched case-insensitively) is forwarded, plus the server
            // id. For example, "--args -x 1" with server S1 yields BOOTSTRAPPER_ARGS "-x 1
            // --server S1".
            var argsIndex = arguments.IndexOf(c => "--args".Equals(c, StringComparison.OrdinalIgnoreCase));
            var argsList = new List<string>(argsIndex < 0 ? Enumerable.Empty<string>() : arguments.Skip(argsIndex + 1)) { $"--server {instance.ServerId}" };
            // Disposing the Process releases only this handle; the started instance keeps running.
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(instanceExe, builder.ToString())
                {
                    WorkingDirectory = instanceDirectory,
                    UseShellExecute = false,
                    Environment = { ["BOOTSTRAPPER_ARGS"] = string.Join(" ", argsList) }
                };
                process.Start();
            }

            try
            {
                // Each launch appends a timestamp here. Its write time drives expiry in
                // ClearOldInstallations, and its presence marks the instance as downloaded. A
                // failure here is only logged.
                using (var writer = File.AppendText(Path.Combine(instanceDirectory, LaunchFile)))
                {
                    writer.WriteLine($"{DateTime.Now:s}");
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Unable to append startup time to launch.txt file", e);
                }
            }
        }

        private void UpdateStatus(string message)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(message);
            }

            _model.StatusMessage = message;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // if resize mode is NoResize, disable the minimize button
            e.CanExecute = (ResizeMode != ResizeMode.NoResize);
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // only CanResize and CanResizeWithGrip are resizable with minimize/maximize buttons
            e.CanExecute = (ResizeMode == ResizeMode.CanResize) || (ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Alt at any time switches to interactive mode. This stops automatic starts
            // and makes not-ready servers be skipped instead of awaited.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                _model.IsInteractive = true;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
