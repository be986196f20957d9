using System;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Progress Notification
    /// </summary>
    [Notification("Progress", RequireRegistration = false)]
    public class ProgressNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the command id of the service.
        /// </summary>
        public Guid CommandId { get; set; }

        /// <summary>
        /// Gets or sets the progress in percent (0-100).
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        public string? Section { get; set; }

        /// <summary>
        /// Gets or sets the command result which can be sent sometimes together with the progress notification.
        /// </summary>
        public string? CommandResult { get; set; }

        /// <summary>
        /// command-id and progress are always written. Section and result are written only when
        /// they are not empty, so an empty string reads back like a missing value.
        /// </summary>
        public XmlElement CreateNotification()
        {
            var xmlNotification = EvbelioCommandHelper.CreateCommand("Progress");
            EvbelioCommandHelper.AddAttribute(xmlNotification, "command-id", CommandId);
            EvbelioCommandHelper.AddAttribute(xmlNotification, "progress", Progress);
            if (!string.IsNullOrEmpty(Section)) EvbelioCommandHelper.AddAttribute(xmlNotification, "section", Section);
            // The result goes through SetResult but is read back from the result attribute. Both
            // ends must keep using that same name.
            if (!string.IsNullOrEmpty(CommandResult)) EvbelioCommandHelper.SetResult(xmlNotification, CommandResult);
            return xmlNotification;
        }
        
        public void InitializeNotification(XmlNode xmlNotification)
        {
            CommandId = EvbelioCommandHelper.GetGuidFromNode(xmlNotification, "command-id", Guid.Empty);
            // The value is not range-checked against 0 to 100 on either side. A missing attribute
            // reads as 0.
            Progress = EvbelioCommandHelper.GetIntegerFromNode(xmlNotification, "progress", 0);
            Section = EvbelioCommandHelper.GetStringFromNode(xmlNotification, "section");
            CommandResult = EvbelioCommandHelper.GetStringFromNode(xmlNotification, "result");
        }
    }
}
