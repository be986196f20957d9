/*
 * Converts an info request to and from XML attributes through EvbelioCommandHelper. CreateXml
 * writes each set value as an attribute, and ParseXml reads the same attribute names back into the
 * properties.
 */
using System;
using System.Xml;

using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    public class GetInfoRequest : IXmlConverter
    {
        private const string SystemIdAttribute = "system-id";
        private const string HardwareIdAttribute = "hardware-id";
        /// <summary>
        /// Legacy name for the hardware id. CreateXml writes it with the same value as hardware-id,
        /// and ParseXml reads it only when hardware-id yields nothing.
        /// </summary>
        private const string OldClientIdAttribute = "client-id";
        private const string ApplicationAttribute = "application";
        private const string TimestampAttribute = "timestamp-utc";
        private const string ConnectionIdAttribute = "connection-id";



        public Guid? SystemId { get; set; }
        public Guid? HardwareId { get; set; }
        public string Application { get; set; }
        public Guid? ConnectionId { get; set; }
        public DateTime TimestampUtc { get; set; }


        public void CreateXml(XmlElement xml)
        {
            // Null Guids are left out of the element entirely, so ParseXml can return them as null
            // again.
            if (SystemId.HasValue)
            {
                EvbelioCommandHelper.AddAttribute(xml, SystemIdAttribute, SystemId.Value);
            }
            if (HardwareId.HasValue)
            {
                EvbelioCommandHelper.AddAttribute(xml, HardwareIdAttribute, HardwareId.Value);
                EvbelioCommandHelper.AddAttribute(xml, OldClientIdAttribute, HardwareId.Value);
            }
            // Application and the timestamp are written without a presence check, unlike the Guid
            // properties.
            EvbelioCommandHelper.AddAttribute(xml, ApplicationAttribute, Application);
            EvbelioCommandHelper.AddAttribute(xml, TimestampAttribute, TimestampUtc, XmlDateTimeSerializationMode.Utc);
            if (ConnectionId.HasValue)
            {
                EvbelioCommandHelper.AddAttribute(xml, ConnectionIdAttribute, ConnectionId.Value);
            }
        }

        public void ParseXml(XmlNode xml)
        {
            SystemId = EvbelioCommandHelper.GetGuidFromNode(xml, SystemIdAttribute);
            HardwareId = EvbelioCommandHelper.GetGuidFromNode(xml, HardwareIdAttribute);
            // Fallback for elements that carry only client-id.
            if (HardwareId == null)
            {
                HardwareId = EvbelioCommandHelper.GetGuidFromNode(xml, OldClientIdAttribute);
            }
            Application = EvbelioCommandHelper.GetStringFromNode(xml, ApplicationAttribute, null);
            // TimestampUtc is not nullable, so a null from the helper becomes DateTime.MinValue.
            TimestampUtc = EvbelioCommandHelper.GetDateTimeFromNode(xml, TimestampAttribute, XmlDateTimeSerializationMode.Utc) ?? DateTime.MinValue;
            ConnectionId = EvbelioCommandHelper.GetGuidFromNode(xml, ConnectionIdAttribute);
        }
    }
}
