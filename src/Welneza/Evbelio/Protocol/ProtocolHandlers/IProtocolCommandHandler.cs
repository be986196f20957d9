using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
  /// <summary>
  /// Handles a Command
  /// </summary>
  public interface IProtocolCommandHandler
  {
    /// <summary>
    /// Handle the Command.
    /// </summary>
    /// <param name="command"> Command from source. </param>
    /// <param name="response"> Response to the command to fill. </param>
    /// <param name="evbelioConnection"> Destination Connection. </param>
    /// <param name="source"> Source of the Command. </param>
    Task<CommandResponse> HandleXmlCommandAsync(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source);
  }
}
