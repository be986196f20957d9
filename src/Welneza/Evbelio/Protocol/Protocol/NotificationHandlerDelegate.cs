/*
 * Async callback that is given a connection, source and destination addresses and a notification,
 * and answers with a bool.
 */
using System.Threading.Tasks;
using Welneza.Evbelio.Protocol.Notifications;

namespace Welneza.Evbelio.Protocol.Protocol
{
  public delegate Task<bool> NotificationHandlerAsync(BaseEvbelioConnection connection, EvbelioAddress source, EvbelioAddress destination, IPortalNotification portalNotification);
}
