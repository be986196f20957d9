namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// A protocol dispatcher not handling anything.
	/// </summary>
	public class NullProtocolDispatcher : IProtocolDispatcher
	{
		/// <summary>
		/// Gets a command handler for a given evbelio namespace and command.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="commandName">the command name of the command.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolCommandHandler? GetCommandHandler(string? evbelioNamespace, string commandName) => null;

		/// <summary>
		/// Gets a notification handler for a given evbelio namespace and notification.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notificationName">the notification name of the notification.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolNotificationHandler? GetNotificationHandler(string? evbelioNamespace, string notificationName) => null;
	}
}
