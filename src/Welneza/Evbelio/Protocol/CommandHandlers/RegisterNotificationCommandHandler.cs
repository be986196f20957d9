/*
 * Handlers for two incoming commands, both setting the result "ok" and returning true as handled.
 * The first passes each Notification child's name, with the sending address, to the connection's
 * RegisterNotification. The second only answers.
 */
using System.Xml;
using Welneza.Evbelio.Protocol.Commands;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.CommandHandlers
{
    [Protocol.Protocol("RegisterNotification")]
    public class RegisterNotificationCommandHandler : BaseCommandHandler
    {
        public override bool HandleCommand(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
        {
            foreach (XmlNode notificationNode in EvbelioCommandHelper.GetChildElementsFromNode(command, "Notification"))
                evbelioConnection.RegisterNotification(EvbelioCommandHelper.GetStringFromNode(notificationNode, "name"), source);

            EvbelioCommandHelper.SetResult(response, "ok");
            return true;
        }
    }

    /// <summary>
    /// Uses the same PingCommand.Name constant the sender puts in its command, so both sides agree
    /// on the name.
    /// </summary>
    [Protocol.Protocol(PingCommand.Name)]
    public class PingCommandHandler : BaseCommandHandler
    {
        public override bool HandleCommand(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
        {
            EvbelioCommandHelper.SetResult(response, "ok");
            return true;
        }
    }
}
