/*
 * Holds the bootstrapper window's bindable state and keeps the remembered configuration as XML in
 * a per-user file. Each settable property goes through Set, which raises PropertyChanged only on a
 * real change. GetManualServer turns the typed text into a Server, and load, save and delete share
 * the static ConfigurationFile path.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using log4net;
using Welneza.Rpc.Deployment.Bootstrapper4.Configuration;

namespace Welneza.Rpc.Deployment.Bootstrapper4
{
    /// <summary>
    /// The main window's data: the instances found, the choice and the remembered configuration.
    /// </summary>
    public class MainWindowModel : INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(BootstrapperConfiguration));

        private Instance _selectedInstance;
        private bool _isInteractive;
        private string _statusMessage;
        private string _manualServer;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is settable so that another path can be used. Save creates its folder when needed.
        /// </summary>
        public static string ConfigurationFile { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evbelio", "Bootstrapper", "Bootstrapper.config");

        public BootstrapperConfiguration Configuration { get; private set; } = new BootstrapperConfiguration();

        public ObservableCollection<Instance> Instances { get; } = new ObservableCollection<Instance>();

        public Instance SelectedInstance
        {
            get => _selectedInstance;
            set => Set(ref _selectedInstance, value);
        }

        public bool IsInteractive
        {
            get => _isInteractive;
            set => Set(ref _isInteractive, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => Set(ref _statusMessage, value);
        }

        /// <summary>
        /// The server the user types, as "host[:port]".
        /// </summary>
        public string ManualServer
        {
            get => _manualServer;
            set => Set(ref _manualServer, value);
        }

        public Server GetManualServer()
        {
            var text = ManualServer?.Trim();
            if (string.IsNullOrEmpty(text) || !Uri.TryCreate("tcp://" + text, UriKind.Absolute, out var uri) ||
                uri.PathAndQuery != "/" || !string.IsNullOrEmpty(uri.UserInfo) || !string.IsNullOrEmpty(uri.Fragment))
            {
                return null;
            }

            // Uri gives -1 when no port is typed, and Math.Max turns that into 0, which Server
            // reads as DefaultPort 8000. DnsSafeHost drops an IPv6 literal's brackets.
            return new Server { Hostname = uri.DnsSafeHost, Port = Math.Max(uri.Port, 0) };
        }

        public void LoadConfiguration()
        {
            try
            {
                // A missing file ends the same way as an unreadable one, with a fresh
                // configuration below.
                if (File.Exists(ConfigurationFile))
                {
                    using (var stream = File.OpenRead(ConfigurationFile))
                    {
                        Configuration = (BootstrapperConfiguration)Serializer.Deserialize(stream);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // A corrupt or unreadable file is only logged, so the bootstrapper starts as if
                // nothing had been remembered.
                Log.Warn("Unable to read '" + ConfigurationFile + "' (ignored).", e);
            }

            Configuration = new BootstrapperConfiguration();
        }

        public void SaveConfiguration()
        {
            try
            {
                // File.Create then replaces any earlier file's content.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFile));
                using (var stream = File.Create(ConfigurationFile))
                {
                    Serializer.Serialize(stream, Configuration);
                }
            }
            catch (Exception e)
            {
                // The error is logged and not thrown, so the caller carries on.
                Log.Error("Unable to write '" + ConfigurationFile + "'.", e);
            }
        }

        public static void DeleteConfiguration()
        {
            // Unlike load and save, this catches nothing, so a failing delete reaches the caller.
            if (File.Exists(ConfigurationFile))
            {
                File.Delete(ConfigurationFile);
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equals(object, object) handles nulls, so setting the same value again raises no
            // event.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // CallerMemberName supplies the calling property's name, such as "StatusMessage".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
