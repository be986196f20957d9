using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// Asks a peer for the notifications of these names:
    /// &lt;RegisterNotification&gt;&lt;Notification name="…"/&gt;&lt;/RegisterNotification&gt;.
    /// </summary>
    public class RegisterNotificationCommand : BasePortalCommand
    {
        public IList<string> Notifications { get; set; } = new List<string>();

        protected virtual string CommandName => "RegisterNotification";

        protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            var xmlCommand = EvbelioCommandHelper.CreateCommand(CommandName);
            foreach (var notification in Notifications)
                EvbelioCommandHelper.AddAttribute(EvbelioCommandHelper.AddElement(xmlCommand, "Notification"), "name", notification);
            return Task.FromResult(xmlCommand);
        }
    }

    /// <summary>
    /// Tells a peer that the notifications of these names are no longer wanted.
    /// </summary>
    public class UnregisterNotificationCommand : RegisterNotificationCommand
    {
        protected override string CommandName => "UnregisterNotification";
    }
}
