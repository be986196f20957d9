using System;
using System.Xml;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Login Error Notification
    /// </summary>
    [Notification("LoginError", RequireRegistration = false)]
    public class LoginErrorNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public LogonResult Result { get; set; }

        /// <summary>
        /// Gets or sets the number of failed login attempts.
        /// </summary>
        public int FailedLoginAttempts { get; set; }

        /// <summary>
        /// Gets or sets the UTC timestamp until this account will not be able to log into the system
        /// due to too many failed attempts.
        /// </summary>
        public DateTime? UnlockUtc { get; set; }

        /// <summary>
        /// The result is written as an enum value, and failed-attempts is always sent, even when it
        /// is zero. The unlock time is written only when present and is serialized in UTC mode.
        /// </summary>
        public XmlElement CreateNotification()
        {
            var xmlNotification = EvbelioCommandHelper.CreateCommand("LoginError");
            EvbelioCommandHelper.AddAttribute(xmlNotification, "result", Result);
            EvbelioCommandHelper.AddAttribute(xmlNotification, "failed-attempts", FailedLoginAttempts);
            if (UnlockUtc.HasValue) EvbelioCommandHelper.AddAttribute(xmlNotification, "unlock", UnlockUtc.Value, XmlDateTimeSerializationMode.Utc);
            return xmlNotification;
        }

        public void InitializeNotification(XmlNode xmlNotification)
        {
            // Unknown or missing results fall back to LogonResult.Unknown, and missing attempts
            // fall back to 0. Unlock is read in UTC mode to match the way it was written.
            Result = EvbelioCommandHelper.GetEnumFromNode<LogonResult>(xmlNotification, "result", LogonResult.Unknown);
            FailedLoginAttempts = EvbelioCommandHelper.GetIntegerFromNode(xmlNotification, "failed-attempts", 0);
            UnlockUtc = EvbelioCommandHelper.GetDateTimeFromNode(xmlNotification, "unlock", XmlDateTimeSerializationMode.Utc);
        }
    }
}
