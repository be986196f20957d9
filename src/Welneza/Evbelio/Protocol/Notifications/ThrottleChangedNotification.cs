/*
 * Maps a ThrottleChanged notification, which names one address and an optional bytes-per-second
 * throttle, to and from XML. Address starts as EvbelioAddress.Error, so CreateNotification refuses
 * to build a message until a real address is set.
 */
using System;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Throttle Changed Notification
    /// </summary>
    [Notification("ThrottleChanged", RequireRegistration = false)]
    public class ThrottleChangedNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public EvbelioAddress Address { get; set; } = EvbelioAddress.Error;

        /// <summary>
        /// Gets or sets the throttle bytes per sec.
        /// </summary>
        public int? ThrottleBytesPerSec { get; set; }

        public XmlElement CreateNotification()
        {
            // Error, Broadcast and DontRoute are rejected so the message always names one concrete
            // address; an Address left at its default fails here.
            if (Address == EvbelioAddress.Error || Address == EvbelioAddress.Broadcast || Address == EvbelioAddress.DontRoute)
                throw new InvalidOperationException($"Cannot use ThrottleChanged notification for address {Address}");

            var xmlNotification = EvbelioCommandHelper.CreateCommand("ThrottleChanged");
            EvbelioCommandHelper.AddAttribute(xmlNotification, "address", Address);
            // A null throttle is left out rather than written.
            if (ThrottleBytesPerSec.HasValue) EvbelioCommandHelper.AddAttribute(xmlNotification, "throttle-bytes-per-sec", ThrottleBytesPerSec.Value);
            return xmlNotification;
        }

        public void InitializeNotification(XmlNode xmlNotification)
        {
            Address = EvbelioCommandHelper.GetPortalAddressFromNode(xmlNotification, "address");
            // Read without a default value and stored in the nullable property, matching
            // CreateNotification, which omits the attribute when the value is null.
            ThrottleBytesPerSec = EvbelioCommandHelper.GetIntegerFromNode(xmlNotification, "throttle-bytes-per-sec");
        }
    }
}
