using Welneza.Evbelio.Protocol.CommandHandlers;
using Welneza.Evbelio.Protocol.NotificationHandlers;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
    /// <summary>
    /// The protocol's own handlers, which every connection has: notification registration, ping
    /// and progress.
    /// </summary>
    public class DefaultProtocolDispatcher : ProtocolDispatcher
    {
        public DefaultProtocolDispatcher()
        {
            AddCommandHandler<RegisterNotificationCommandHandler>();
            AddCommandHandler<UnregisterNotificationCommandHandler>();
            AddCommandHandler<PingCommandHandler>();
            AddNotificationHandler<ProgressNotificationHandler>();
        }
    }
}
