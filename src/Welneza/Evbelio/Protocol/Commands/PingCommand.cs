/*
 * Builds the Ping command as a bare element with the constant name and no attributes, returned as
 * a completed task since nothing needs awaiting.
 */
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// Keeps a connection alive; the peer answers "ok".
    /// </summary>
    public class PingCommand : BasePortalCommand
    {
        public const string Name = "Ping";

        protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            return Task.FromResult(EvbelioCommandHelper.CreateCommand(Name));
        }
    }
}
