/*
 * Contract for a command that is built as XML for a connection and destination and then given the
 * XML response.
 */
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
  public interface IPortalCommand
  {
    Task<XmlElement> CreateCommandAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination);
    void ProcessResponse(XmlElement xmlResponse);
  }
}
