using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
  /// <summary>
  /// Handles a Notification
  /// </summary>
  public interface IProtocolNotificationHandler
  {
    /// <summary>
    /// Handle a Notification.
    /// </summary>
    /// <param name="notification"> Source of Notification </param>
    /// <param name="source"> Source of the Notification. </param>
    /// <param name="evbelioConnection"> Connection </param>
    /// <returns> <c> true </c> if handled, otherwise <c> false </c>. </returns>
    Task<bool> HandleNotificationAsync(XmlElement notification, EvbelioAddress source, EvbelioConnection evbelioConnection);
  }
}
