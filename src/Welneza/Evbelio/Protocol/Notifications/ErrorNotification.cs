/*
 * Maps an Error notification to and from XML, carrying only its code attribute in both directions.
 */
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Error Notification
    /// </summary>
    [Notification("Error", RequireRegistration = false)]
    public class ErrorNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public string? Code { get; set; }

        public XmlElement CreateNotification()
        {
            var xmlNotification = EvbelioCommandHelper.CreateCommand("Error");
            // Code is passed as it stands, null included, with no check here.
            EvbelioCommandHelper.AddAttribute(xmlNotification, "code", Code);
            return xmlNotification;
        }

        public void InitializeNotification(XmlNode xmlNotification)
        {
            // Reads the same "code" attribute that CreateNotification writes, so a round trip
            // keeps the value.
            Code = EvbelioCommandHelper.GetStringFromNode(xmlNotification, "code");
        }
    }
}
