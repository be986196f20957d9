/*
 * Converts a ConnectionChanged notification between XML and a Client object: CreateNotification
 * writes the client into a new command element, and InitializeNotification builds a client from a
 * received node.
 */
using System;
using System.Xml;
using Welneza.Evbelio.Protocol.Data;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Connection Changed Notification
    /// </summary>
    [Notification("ConnectionChanged")]
    public class ConnectionChangedNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the client.
        /// </summary>
        public Client? Client { get; set; }

        public XmlElement CreateNotification()
        {
            if (Client == null)
                throw new InvalidOperationException("Unable to send notification if Client property is not set.");

            var xmlElement = EvbelioCommandHelper.CreateCommand("ConnectionChanged");
            // ToXml fills the element in place, so the element returned is the one created just
            // above.
            Client.ToXml(xmlElement);
            return xmlElement;
        }

        public void InitializeNotification(XmlNode xmlNotification)
        {
            // Replaces any earlier Client; the whole node is handed to the Client constructor for
            // parsing.
            Client = new Client(xmlNotification);
        }
    }
}
