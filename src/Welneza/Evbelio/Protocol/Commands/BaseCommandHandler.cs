/*
 * Lets synchronous handlers plug into the async pipeline: the sealed HandleCommandAsync wraps
 * HandleCommand's bool in a completed task, so an exception from HandleCommand is thrown before
 * any task exists and still reaches the catch in HandleXmlCommandAsync.
 */
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    public abstract class BaseCommandHandler : BaseAsyncCommandHandler
    {
        public sealed override Task<bool> HandleCommandAsync(
            XmlElement command,
            XmlElement response,
            EvbelioConnection evbelioConnection,
            EvbelioAddress source)
        {
            return Task.FromResult(HandleCommand(command, response, evbelioConnection, source));
        }

        /// <summary>
        /// Return true when the command was handled; false makes the caller report it as unhandled.
        /// </summary>
        public abstract bool HandleCommand(
            XmlElement command,
            XmlElement response,
            EvbelioConnection evbelioConnection,
            EvbelioAddress source);
    }
}
