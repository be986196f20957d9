using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Xml;

namespace Welneza.Rpc.Global.Configuration
{
    [Serializable]
    [XmlRoot(ElementName = "system", IsNullable = false, Namespace = SchemaNamespace)]
    public class SystemSettings : BaseXmlSerializableObject
    {
        public const string SchemaNamespace = "urn:Welneza.Rpc";

        public const string ElementName = "system";

        protected const string SystemTypeElementName = "systemtype";
        protected const string SystemNameElementName = "systemname";
        protected const string CustomerNameElementName = "customername";
        protected const string StreetElementName = "street";
        protected const string ZipcodeElementName = "zipcode";
        protected const string CityElementName = "city";
        protected const string DefaultLanguageElementName = "defaultlanguage";

        public static readonly string SystemConfigXmlPath = (ConfigurationManager.AppSettings["system-configuration-file"] ?? Path.Combine(GlobalConfiguration.ConfigurationPackagePath, "SystemConfig.xml"));
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static SystemSettings Global { get; } = CreateFromFile();

        public static SystemSettings CreateFromFile()
        {
            try
            {
                using (var reader = new StreamReader(SystemConfigXmlPath))
                {
                    return XmlSerializerHelper.Deserialize<SystemSettings>(reader);
                }
            }
            catch (Exception e)
            {
                if (Log.IsWarnEnabled)
                {
                    Log.Warn("We where unable to read the SystemConfig", e);
                }

                throw;
            }
        }

        public SystemType SystemType { get; set; }

        public string SystemName { get; set; }

        public string CustomerName { get; set; }

        public string Street { get; set; }

        public string Zipcode { get; set; }

        public string City { get; set; }

        public string DefaultLanguage { get; set; }

        public LoggingSettings Logging { get; set; } = new LoggingSettings();

        public DiagnosticsSettings Diagnostics { get; set; } = new DiagnosticsSettings();

        public override void ReadXml(XmlReader reader)
        {
            if (!Enum.TryParse<SystemType>(reader[SystemTypeElementName], out var systemType))
            {
                systemType = SystemType.Welneza;
            }
            SystemType = systemType;
            SystemName = reader[SystemNameElementName];
            CustomerName = reader[CustomerNameElementName];
            Street = reader[StreetElementName];
            Zipcode = reader[ZipcodeElementName];
            City = reader[CityElementName];
            DefaultLanguage = reader[DefaultLanguageElementName];

            using (var nestedReader = new XmlReaderHelper(reader))
            {
                while (nestedReader.MoveToNextChildElement())
                {
                    if (reader.NamespaceURI == SchemaNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "logging":
                                Logging = new LoggingSettings();
                                Logging.ReadXml(reader);
                                MoveToNextItem(reader);
                                continue;
                            case "diagnostics":
                                Diagnostics = new DiagnosticsSettings();
                                Diagnostics.ReadXml(reader);
                                MoveToNextItem(reader);
                                continue;
                        }
                        MoveToNextItem(reader);
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("xmlns", null, SchemaNamespace);
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            writer.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, @"Configuration\SystemConfig.xsd");
            writer.WriteAttributeString(SystemTypeElementName, SystemType.ToString());
            writer.WriteAttributeString(SystemNameElementName, SystemName);
            writer.WriteAttributeString(CustomerNameElementName, CustomerName);
            writer.WriteAttributeString(StreetElementName, Street);
            writer.WriteAttributeString(ZipcodeElementName, Zipcode);
            writer.WriteAttributeString(CityElementName, City);
            writer.WriteAttributeString(DefaultLanguageElementName, DefaultLanguage);

            writer.WriteStartElement("logging");
            Logging.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("diagnostics");
            Diagnostics.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
