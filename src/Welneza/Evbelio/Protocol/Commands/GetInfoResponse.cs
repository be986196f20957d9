/*
 * Writes and reads a GetInfo answer as attributes of one XML element: a UTC timestamp, the
 * platform and, when present, three application attributes. CreateXml and ParseXml share the
 * attribute name constants, so what one writes the other reads back.
 */
using System;
using System.Xml;
using Welneza.Evbelio.Protocol.CommandCommon;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// A client's answer to GetInfo: when, which application and which platform.
    /// </summary>
    public class GetInfoResponse : IXmlConverter
    {
        private const string TimestampAttribute = "timestamp-utc";
        private const string AssemblyNameAttribute = "application-name";
        private const string VersionAttribute = "application-version";
        private const string InformationAttribute = "application-information";
        private const string PlatformAttribute = "platform";

        public DateTime TimestampUtc { get; set; }

        public ApplicationInfo ApplicationInfo { get; set; }

        public string Platform { get; set; }

        public void CreateXml(XmlElement xml)
        {
            // Written in UTC serialization mode, the same mode ParseXml reads it with.
            EvbelioCommandHelper.AddAttribute(xml, TimestampAttribute, TimestampUtc, XmlDateTimeSerializationMode.Utc);
            // The application attributes are written only when ApplicationInfo is set, so a reader
            // of that XML finds no application name.
            if (ApplicationInfo != null)
            {
                EvbelioCommandHelper.AddAttribute(xml, AssemblyNameAttribute, ApplicationInfo.AssemblyName);
                EvbelioCommandHelper.AddAttribute(xml, VersionAttribute, ApplicationInfo.Version);
                EvbelioCommandHelper.AddAttribute(xml, InformationAttribute, ApplicationInfo.Information);
            }

            EvbelioCommandHelper.AddAttribute(xml, PlatformAttribute, Platform);
        }

        public void ParseXml(XmlNode xml)
        {
            // When the helper returns no timestamp, TimestampUtc becomes DateTime.MinValue rather
            // than staying nullable.
            TimestampUtc = EvbelioCommandHelper.GetDateTimeFromNode(xml, TimestampAttribute, XmlDateTimeSerializationMode.Utc) ?? DateTime.MinValue;
            var assemblyName = EvbelioCommandHelper.GetStringFromNode(xml, AssemblyNameAttribute);
            // The application name decides: when none is read, no ApplicationInfo is built, even
            // if version or information attributes exist.
            ApplicationInfo = assemblyName == null
                ? null
                : new ApplicationInfo
                {
                    AssemblyName = assemblyName,
                    Version = EvbelioCommandHelper.GetStringFromNode(xml, VersionAttribute),
                    Information = EvbelioCommandHelper.GetStringFromNode(xml, InformationAttribute)
                };
            Platform = EvbelioCommandHelper.GetStringFromNode(xml, PlatformAttribute);
        }
    }
}
