using Welneza.Evbelio.Protocol.Notifications;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
  /// <summary>
  /// Manages finding handlers for Commands/Notifications.
  /// </summary>
  public interface IProtocolDispatcher
  {
    /// <summary>
    /// Get a command handler.
    /// </summary>
    /// <param name="evbelioNamespace"> NameSpace for the handler. </param>
    /// <param name="commandName"> Name of the Command to get. </param>
    /// <returns> Handler meeting the request. </returns>
    IProtocolCommandHandler GetCommandHandler( string evbelioNamespace, string commandName );

    /// <summary>
    /// Get a notification handler.
    /// </summary>
    /// <param name="evbelioNamespace"> NameSpace for the handler. </param>
    /// <param name="notificationName"> Name of the Notification to get. </param>
    /// <returns> Handler meeting the request. </returns>
    IProtocolNotificationHandler GetNotificationHandler( string evbelioNamespace, string notificationName );
  }
}
