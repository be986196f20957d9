/*
 * Converts a client record to and from XML attributes: address, name, remote IP and a connected
 * flag.
 */
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Data
{
    /// <summary>
    /// A client of the portal whose connection came or went.
    /// </summary>
    public class Client
    {
        public Client()
        {
        }

        public Client(XmlNode xml)
        {
            Address = EvbelioCommandHelper.GetPortalAddressFromNode(xml, "address");
            Name = EvbelioCommandHelper.GetStringFromNode(xml, "name");
            RemoteIp = EvbelioCommandHelper.GetStringFromNode(xml, "remote-ip");
            IsConnected = EvbelioCommandHelper.GetBooleanFromNode(xml, "connected", false);
        }

        /// <summary>
        /// Stays EvbelioAddress.Error until set or parsed, so ToXml writes that value for an
        /// address never given.
        /// </summary>
        public EvbelioAddress Address { get; set; } = EvbelioAddress.Error;

        public string Name { get; set; }

        public string RemoteIp { get; set; }

        public bool IsConnected { get; set; }

        public void ToXml(XmlElement xml)
        {
            EvbelioCommandHelper.AddAttribute(xml, "address", Address);
            // Name and remote IP are left out when null, while address and connected are always
            // written.
            if (Name != null)
                EvbelioCommandHelper.AddAttribute(xml, "name", Name);
            if (RemoteIp != null)
                EvbelioCommandHelper.AddAttribute(xml, "remote-ip", RemoteIp);
            EvbelioCommandHelper.AddAttribute(xml, "connected", IsConnected);
        }
    }
}
