/*
 * Handles an incoming Progress notification by parsing the XML into a ProgressNotification and
 * passing it, with its source address, to the connection; the returned task and its bool come from
 * the connection.
 */
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Notifications;
using Welneza.Evbelio.Protocol.Protocol;
using Welneza.Evbelio.Protocol.ProtocolHandlers;

namespace Welneza.Evbelio.Protocol.NotificationHandlers
{
    /// <summary>
    /// Progress Notification Handler
    /// </summary>
    [Protocol("Progress")]
    public class ProgressNotificationHandler : IProtocolNotificationHandler
    {
        public Task<bool> HandleNotificationAsync(XmlElement notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
        {
            var reportProgressNotificationRequest = new ProgressNotification();
            // Parsing must happen before the hand-off; missing attributes leave defaults such as
            // an empty command id and progress 0.
            reportProgressNotificationRequest.InitializeNotification(notification);
            return evbelioConnection.OnProgressNotificationAsync(source, reportProgressNotificationRequest);
        }
    }
}
