/*
 * Builds a StopCommand element whose command-id attribute carries CommandId, naming the command to
 * stop; the XML is ready at once, so a completed task is returned.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// Stops a long-running command on the peer that runs it.
    /// </summary>
    public class StopCommand : BasePortalCommand
    {
        public Guid CommandId { get; set; }

        protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            var xmlCommand = EvbelioCommandHelper.CreateCommand("StopCommand");
            EvbelioCommandHelper.AddAttribute(xmlCommand, "command-id", CommandId);
            return Task.FromResult(xmlCommand);
        }
    }
}
