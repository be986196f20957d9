using System;
using System.Configuration;
using System.IO;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Helpers;

namespace Welneza.Rpc.Global.Configuration
{
    public static class GlobalConfiguration
    {
        /// <summary>
        /// Folder location: [C:]\ProgramData\Evbelio\Rpc
        /// </summary>
        private const string ApplicationName = "Rpc";

        private const string CompanyName = "Evbelio";

        private static string _applicationProgramDataFolder;

        public static string ApplicationProgramDataFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(_applicationProgramDataFolder))
                {
                    return _applicationProgramDataFolder;
                }

                if (ConfigurationManager.AppSettings["default-data-directory"] != null)
                {
                    _applicationProgramDataFolder = ConfigurationManager.AppSettings["default-data-directory"];
                }
                else
                {
                    _applicationProgramDataFolder = new CommonApplicationDataFolderHandler(CompanyName, ApplicationName).ToString();
                }

                return _applicationProgramDataFolder;
            }
        }

        public static readonly string ReportPackagesPath = GetFileLocation("reporting-path", Path.Combine(ConfigurationPackagePath, "Reporting"));

        public static readonly string BatchingFolderPath = Path.Combine(ApplicationProgramDataFolder, "Batches");

        /// <summary>
        /// Path to the current Erp configuration "modules"
        /// i.e D:\ProgramData\Evbelio\Rpc\Configuration\Erp\
        /// </summary>
        public static readonly string ErpConfigurationPath = Path.Combine(ConfigurationPackagePath, "Erp");

        /// <summary>
        /// Path to external items, i.e carousels
        /// i.e D:\ProgramData\Evbelio\Rpc\Configuration\External\
        /// </summary>
        public static readonly string ExternalConfigurationPath = Path.Combine(ConfigurationPackagePath, "External");

        /// <summary>
        /// Folderpath for the runtime erp-stuff
        /// i.e D:\ProgramData\Evbelio\Rpc\Erp
        /// </summary>
        public static readonly string ErpFolderPath = Path.Combine(ApplicationProgramDataFolder, "Erp");

        public static readonly string BatchTemplates = Path.Combine(ConfigurationPackagePath, "BatchTemplates");

        public static readonly string DataFolderPath = Path.Combine(ApplicationProgramDataFolder, "Data");

        public static readonly string QueueFolderPath = Path.Combine(DataFolderPath, "Queues");

        public static readonly string EquipmentTemplates = Path.Combine(ConfigurationPackagePath, "EquipmentTemplates");

        public static readonly string Deployments = Path.Combine(ApplicationProgramDataFolder, "Deployments");

        public static readonly string DeploymentsActual = Path.Combine(Deployments, "Actual");

        public static readonly string DeploymentsBackup = Path.Combine(Deployments, "Backup");

        public static readonly string DeploymentsPowerShellModules = Path.Combine(Deployments, "PowerShellModules");

        public static readonly string LoggingFolder = Path.Combine(ApplicationProgramDataFolder, "Logging");

        public static readonly string PackageConfigurations = Path.Combine(ConfigurationPackagePath, "PackageConfigurations");

        public static string ApplicationLocalDataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evbelio/Rpc/");
            }
        }

        public static string ConfigurationPackagePath
        {
            get
            {
                return GetFileLocation("configurationPackage-path", Path.Combine(ApplicationProgramDataFolder, "Configuration"));
            }
        }

        /// <summary>
        /// Folder Path to the Standalone HMI config combination file
        /// e.g C:\Program Files (X86)\Evbelio\Rpc\6.0
        /// </summary>
        public static string HmiZipDirectory
        {
            get
            {
                return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(AssemblyHelper.GetEntryAssembly().CodeBase).Path));
            }
        }

        public static string HmiConfigFileName
        {
            get
            {
                return "HmiConfig.xml";
            }
        }

        public static string TranslationFolder
        {
            get
            {
                return Path.Combine(ConfigurationPackagePath, "Translations");
            }
        }

        private static string GetFileLocation(string appSetting, string defaultFile)
        {
            var path = ConfigurationManager.AppSettings[appSetting];

            if (string.IsNullOrEmpty(path))
            {
                return defaultFile;
            }

            return path;
        }
    }
}
