/*
 * Checks that the configuration paths resolve to relative folders under RpcData, and that system
 * settings load from a SystemConfig.xml written into the configuration folder. WriteSystemConfig
 * must run before SystemSettings.Global is first touched, because the settings are read only at
 * that point. The loaded settings are then serialized back to XML and read again to prove the
 * round trip keeps their values.
 */
using System.IO;
using System.Xml.Serialization;
using Welneza.Rpc.Global.Configuration;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Xml;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PathsFollowTheApplicationSettings()
        {
            // The paths are relative, so every file written under them lands below the current
            // working directory.
            Assert.Equal("RpcData", GlobalConfiguration.ApplicationProgramDataFolder);
            Assert.Equal(Path.Combine("RpcData", "Configuration"), GlobalConfiguration.ConfigurationPackagePath);
            Assert.Equal(Path.Combine("RpcData", "Configuration", "Translations"), GlobalConfiguration.TranslationFolder);
            Assert.Equal(Path.Combine("RpcData", "Data", "Queues"), GlobalConfiguration.QueueFolderPath);
            Assert.Equal("Reports", GlobalConfiguration.ReportPackagesPath);
        }

        /// <summary>
        /// Writes the system configuration the program reads at SystemSettings' first use.
        /// </summary>
        public static void WriteSystemConfig()
        {
            // Creates the folder first so the write succeeds in a fresh working directory; an
            // existing SystemConfig.xml is overwritten.
            Directory.CreateDirectory(GlobalConfiguration.ConfigurationPackagePath);
            File.WriteAllText(Path.Combine(GlobalConfiguration.ConfigurationPackagePath, "SystemConfig.xml"), SystemConfigXml);
        }

        /// <summary>
        /// Two logging elements are present, and the asserts expect the values from the one in
        /// urn:Welneza.Rpc, not from the empty one nested under urn:other.
        /// </summary>
        private const string SystemConfigXml = @"<system xmlns='urn:Welneza.Rpc' systemtype='Welneza' systemname='Line 1' customername='Acme' city='Gent'>
  <other xmlns='urn:other'><logging /></other>
  <logging logLevelLog4NET='Error' log4Net='true' appInsightInstrumentationKey='not-a-guid' />
  <diagnostics wcfDebugMode='true' />
</system>";

        [Fact]
        public void SystemSettingsAreReadAndWrittenAsXml()
        {
            WriteSystemConfig();

            var settings = SystemSettings.Global;

            Assert.Equal(SystemType.Welneza, settings.SystemType);
            Assert.Equal("Line 1", settings.SystemName);
            Assert.Equal("Gent", settings.City);
            Assert.Equal(LogLevel.Error, settings.Logging.LevelLog4Net);
            // The XML gives no App Insights level, so Information is the default the settings must
            // fall back to.
            Assert.Equal(LogLevel.Information, settings.Logging.LevelAppInsight);
            Assert.True(settings.Logging.EnableLog4Net);
            // A key that is not a GUID is expected to come back as null instead of failing the
            // load.
            Assert.Null(settings.Logging.AppInsightInstrumentationKey);
            Assert.True(settings.Diagnostics.WcfDebugMode);

            var writer = new StringWriter();
            new XmlSerializer(typeof(SystemSettings)).Serialize(writer, settings);
            Assert.Contains(@"xsi:noNamespaceSchemaLocation=""Configuration\SystemConfig.xsd""", writer.ToString());
            var reread = XmlSerializerHelper.Deserialize<SystemSettings>(new StringReader(writer.ToString()));
            Assert.Equal("Acme", reread.CustomerName);
            Assert.Equal(LogLevel.Error, reread.Logging.LevelLog4Net);
            Assert.True(reread.Diagnostics.WcfDebugMode);
        }
    }
}
