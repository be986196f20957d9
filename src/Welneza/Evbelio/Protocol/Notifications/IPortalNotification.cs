using System.Xml;

namespace Welneza.Evbelio.Protocol.Notifications
{
  /// <summary>
  /// Base for all notifications that will be send from the portal to a client.
  /// </summary>
  public interface IPortalNotification
  {
    /// <summary>
    /// Builds the notification XML; InitializeNotification restores it from a received node.
    /// </summary>
    XmlElement CreateNotification();
    void InitializeNotification(XmlNode xmlNotification);
  }
}
