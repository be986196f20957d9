using System;
using System.Reflection;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// An implementation of a dispatcher reading command and notification delegates using factory methods.
	/// </summary>
	public class FactoryProtocolDispatcher : IProtocolDispatcher
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FactoryProtocolDispatcher"/> class
		/// </summary>
		/// <param name="commandHandlerFactory">a factory method for command handlers.</param>
		/// <param name="notificationHandlerFactory">a factory method for notification handlers.</param>
		public FactoryProtocolDispatcher(Func<string, IProtocolCommandHandler?> commandHandlerFactory, Func<string, IProtocolNotificationHandler?> notificationHandlerFactory)
		{
			_commandHandlerFactory = commandHandlerFactory;
			_notificationHandlerFactory = notificationHandlerFactory;
		}

		/// <summary>
		/// Gets a command handler for a given evbelio namespace and command.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="commandName">the command name of the command.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolCommandHandler? GetCommandHandler(string? evbelioNamespace, string commandName)
		{
			// With no namespace the bare name is passed, otherwise "ns:name"; for example "sys"
			// and "Ping" give "sys:Ping".
			var fullName = GetFullName(evbelioNamespace, commandName);
			try
			{
				// Null from the factory means no handler; the caller sees it the same as a failure
				// below.
				return _commandHandlerFactory(fullName);
			}
			catch (Exception ex)
			{
				if (_log.IsErrorEnabled)
					_log.Error($"Unexpected exception while creating command handler for {fullName}", ex);

				// Any factory exception is logged and turned into null, so dispatch treats it as
				// an unknown command.
				return null!;
			}
		}

		/// <summary>
		/// Gets a notification handler for a given evbelio namespace and notification.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notificationName">the notification name of the notification.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolNotificationHandler? GetNotificationHandler(string? evbelioNamespace, string notificationName)
		{
			var fullName = GetFullName(evbelioNamespace, notificationName);
			try
			{
				// Same rule as for commands: a throwing factory yields null, never an exception.
				return _notificationHandlerFactory(fullName);
			}
			catch (Exception ex)
			{
				if (_log.IsErrorEnabled)
					_log.Error($"Unexpected exception while creating notification handler for {fullName}", ex);

				return null!;
			}
		}

		/// <summary>
		/// Gets the full name of a command of notification given a namespace.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="name">the name of the command or notification. Cannot be null.</param>
		/// <returns>the full name.</returns>
		private static string GetFullName(string? evbelioNamespace, string name) => evbelioNamespace == null ? name : string.Concat(evbelioNamespace, ":", name);

		#region Private Fields

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod()?.DeclaringType!);
		private readonly Func<string, IProtocolCommandHandler?> _commandHandlerFactory;
		private readonly Func<string, IProtocolNotificationHandler?> _notificationHandlerFactory;

		#endregion Private Fields
	}
}
