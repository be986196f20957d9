/*
 * Handles an UnregisterNotification command: the name of each Notification child of the command is
 * unregistered on the connection for the sending address, and then the response is marked ok.
 */
using System.Xml;
using Welneza.Evbelio.Protocol.Commands;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.CommandHandlers
{
    [Protocol.Protocol("UnregisterNotification")]
    public class UnregisterNotificationCommandHandler : BaseCommandHandler
    {
        public override bool HandleCommand(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
        {
            var notificationNodes = EvbelioCommandHelper.GetChildElementsFromNode(command, "Notification");
            // Children are handled in document order; with no Notification children nothing is
            // unregistered, but the reply still reports ok.
            foreach (XmlNode notificationNode in notificationNodes)
            {
                var name = EvbelioCommandHelper.GetStringFromNode(notificationNode, "name");
                evbelioConnection.UnregisterNotification(name, source);
            }

            // Ok is set whatever the unregister calls did for each name.
            EvbelioCommandHelper.SetResult(response, "ok");
            return true;
        }
    }
}
