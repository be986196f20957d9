using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Notifications;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// A basic implementation for an protocol dispatcher.
	/// </summary>
	public class ProtocolDispatcher : IProtocolDispatcher
	{
		/// <summary>
		/// A delegate to asynchronously handle a evbelio command.
		/// </summary>
		/// <param name="command">the XML element of the command.</param>
		/// <param name="response">the XML element of the response that has to be filled in by the handler. Can be null.</param>
		/// <param name="evbelioConnection">the evbelio client from which this command comes from.</param>
		/// <param name="source">the source address of the message.</param>
		/// <returns>true if the command was successfully handled, or false if it should be discarded.</returns>
		public delegate Task<CommandResponse> HandleAsyncCommandDelegate(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source);

		/// <summary>
		/// A delegate to asynchronously handle a evbelio command.
		/// </summary>
		/// <param name="command">the XML element of the command.</param>
		/// <param name="response">the XML element of the response that has to be filled in by the handler. Can be null.</param>
		/// <param name="evbelioConnection">the evbelio client from which this command comes from.</param>
		/// <param name="source">the source address of the message.</param>
		/// <returns>true if the command was successfully handled, or false if it should be discarded.</returns>
		public delegate Task<bool> SimpleHandleAsyncCommandDelegate(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source);

		/// <summary>
		/// A delegate to asynchronously handle a evbelio notification.
		/// </summary>
		/// <param name="notification">the XML element of the notification message.</param>
		/// <param name="source">the source address of the notification message.</param>
		/// <param name="evbelioConnection">the evbelio connection from which this notification comes from.</param>
		/// <returns>true if the notification was successfully handled, or false if it should be discarded.</returns>
		public delegate Task<bool> HandleAsyncNotificationDelegate(XmlElement notification, EvbelioAddress source, EvbelioConnection evbelioConnection);

		/// <summary>
		/// A delegate to asynchronously handle a evbelio notification.
		/// </summary>
		/// <typeparam name="T">the type of notification.</typeparam>
		/// <param name="notification">the XML element of the notification message.</param>
		/// <param name="source">the source address of the notification message.</param>
		/// <param name="evbelioConnection">the evbelio connection from which this notification comes from.</param>
		/// <returns>true if the notification was successfully handled, or false if it should be discarded.</returns>
		public delegate Task<bool> TypedHandleAsyncNotificationDelegate<in T>(T notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
			where T : IPortalNotification;

		/// <summary>
		/// Gets a command handler for a given evbelio namespace and command.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="commandName">the command name of the command.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolCommandHandler? GetCommandHandler(string? evbelioNamespace, string commandName)
			=> GetHandler(_commandHandlers, _typedCommandHandlers, evbelioNamespace, commandName);

		/// <summary>
		/// Gets a notification handler for a given evbelio namespace and notification.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notificationName">the notification name of the notification.</param>
		/// <returns>the command handler, or null if not found.</returns>
		public IProtocolNotificationHandler? GetNotificationHandler(string? evbelioNamespace, string notificationName)
			=> GetHandler(_notificationHandlers, _typedNotificationHandlers, evbelioNamespace, notificationName);

		/// <summary>
		/// Adds a command handler to the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="command">the command name.</param>
		/// <param name="simpleHandleAsyncCommandDelegate">the command handler trying to handle <paramref name="command"/> of <paramref name="evbelioNamespace"/>.</param>
		public void AddCommandHandler(string? evbelioNamespace, string command, SimpleHandleAsyncCommandDelegate simpleHandleAsyncCommandDelegate)
			=> AddCommandHandler(evbelioNamespace, command, new AnonymousCommandHandler(simpleHandleAsyncCommandDelegate));

		/// <summary>
		/// Adds a command handler to the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="command">the command name.</param>
		/// <param name="commandHandler">the command handler trying to handle <paramref name="command"/> of <paramref name="evbelioNamespace"/>.</param>
		public void AddCommandHandler(string? evbelioNamespace, string command, IProtocolCommandHandler commandHandler)
		{
			// Add throws on a duplicate full name, so each namespace and command pair can be
			// registered once in this dictionary.
			var fullName = GetFullName(evbelioNamespace, command);
			lock (_commandHandlers)
				_commandHandlers.Add(fullName, commandHandler);
		}

		/// <summary>
		/// Adds a command handler type to the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="command">the command name.</param>
		/// <param name="commandHandlerType">the command handler type trying to handle <paramref name="command"/> of <paramref name="evbelioNamespace"/>.</param>
		/// <remarks>
		/// The command handler type must implement a default constructor.
		/// </remarks>
		public void AddCommandHandler(string? evbelioNamespace, string command, Type commandHandlerType)
		{
			// The type is only checked for a default constructor when it is looked up, not here.
			var fullName = GetFullName(evbelioNamespace, command);
			lock (_typedCommandHandlers)
				_typedCommandHandlers.Add(fullName, commandHandlerType);
		}

		/// <summary>
		/// Adds a command handler.
		/// </summary>
		/// <typeparam name="T">the type of command.</typeparam>
		public void AddCommandHandler<T>()
			where T : IProtocolCommandHandler, new()
		{
			var attribute = typeof(T).GetCustomAttribute<ProtocolAttribute>();
			if (attribute == null)
				throw new InvalidOperationException($"{typeof(T).FullName} should use a {nameof(ProtocolAttribute)} (or call override).");

			// By type, so the connection sees a long-running handler's interfaces.
			AddCommandHandler(attribute.Namespace, attribute.Mnemonic, typeof(T));
		}

		/// <summary>
		/// Adds a strongly-typed notification handler.
		/// </summary>
		/// <typeparam name="T">the type of notification.</typeparam>
		/// <param name="handleAsyncNotificationDelegate">the command handler trying to handle the notification.</param>
		public void AddNotificationHandler<T>(TypedHandleAsyncNotificationDelegate<T> handleAsyncNotificationDelegate)
			where T : IPortalNotification, new()
		{
			var attribute = typeof(T).GetCustomAttribute<NotificationAttribute>();
			if (attribute == null)
				throw new InvalidOperationException($"{typeof(T).FullName} should use a {nameof(NotificationAttribute)} (or call override).");

			AddNotificationHandler(attribute.Namespace, attribute.Notification, handleAsyncNotificationDelegate);
		}

		/// <summary>
		/// Adds a strongly-typed notification handler.
		/// </summary>
		/// <typeparam name="T">the type of notification.</typeparam>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notificationName">the name of notification.</param>
		/// <param name="handleAsyncNotificationDelegate">the command handler trying to handle the notification.</param>
		public void AddNotificationHandler<T>(string? evbelioNamespace, string notificationName, TypedHandleAsyncNotificationDelegate<T> handleAsyncNotificationDelegate)
			where T : IPortalNotification, new()
		{
			if (notificationName == null)
				throw new ArgumentNullException(nameof(notificationName));

			AddNotificationHandler(evbelioNamespace, notificationName, new AnonymousNotificationHandler((xmlNotification, source, evbelioConnection) =>
			{
				// A new notification object is built and filled from the XML on every message,
				// then handed to the typed delegate.
				var t = new T();
				t.InitializeNotification(xmlNotification);
				return handleAsyncNotificationDelegate(t, source, evbelioConnection);
			}));
		}

		/// <summary>
		/// Adds a notification handler.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notification">the notification name.</param>
		/// <param name="handleAsyncNotificationDelegate">the command handler trying to handle <paramref name="notification"/> of <paramref name="evbelioNamespace"/>.</param>
		public void AddNotificationHandler(string? evbelioNamespace, string notification, HandleAsyncNotificationDelegate handleAsyncNotificationDelegate)
			=> AddNotificationHandler(evbelioNamespace, notification, new AnonymousNotificationHandler(handleAsyncNotificationDelegate));

		/// <summary>
		/// Adds a notification handler to the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notification">the notification name.</param>
		/// <param name="notificationHandler">the notification handler trying to handle <paramref name="notification"/> of <paramref name="evbelioNamespace"/>.</param>
		public void AddNotificationHandler(string? evbelioNamespace, string notification, IProtocolNotificationHandler notificationHandler)
		{
			// Duplicates throw, as for commands.
			var fullName = GetFullName(evbelioNamespace, notification);
			lock (_notificationHandlers)
				_notificationHandlers.Add(fullName, notificationHandler);
		}

		/// <summary>
		/// Adds a notification handler type to the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notification">the notification name.</param>
		/// <param name="notificationHandlerType">the notification handler trying to handle <paramref name="notification"/> of <paramref name="evbelioNamespace"/>.</param>
		public void AddNotificationHandler(string? evbelioNamespace, string notification, Type notificationHandlerType)
		{
			// Resolved at lookup time by building a new instance of the type.
			var fullName = GetFullName(evbelioNamespace, notification);
			lock (_typedNotificationHandlers)
				_typedNotificationHandlers.Add(fullName, notificationHandlerType);
		}

		/// <summary>
		/// Adds a notification handler.
		/// </summary>
		/// <typeparam name="T">the type of notification.</typeparam>
		public void AddNotificationHandler<T>()
			where T : IProtocolNotificationHandler, new()
		{
			var attribute = typeof(T).GetCustomAttribute<ProtocolAttribute>();
			if (attribute == null)
				throw new InvalidOperationException($"{typeof(T).FullName} should use a {nameof(ProtocolAttribute)} (or call override).");

			// By type, so the connection sees which protocol handler it is.
			AddNotificationHandler(attribute.Namespace, attribute.Mnemonic, typeof(T));
		}

		/// <summary>
		/// Removes a command handler from the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="command">the command name.</param>
		public void RemoveCommandHandler(string? evbelioNamespace, string command)
		{
			var fullName = GetFullName(evbelioNamespace, command);
			// Each dictionary is changed under its own lock, as adding and lookup take it.
			lock (_commandHandlers)
				_commandHandlers.Remove(fullName);
			lock (_typedCommandHandlers)
				_typedCommandHandlers.Remove(fullName);
		}

		/// <summary>
		/// Removes a notification handler from the dispatcher.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="notification">the notification name.</param>
		public void RemoveNotificationHandler(string? evbelioNamespace, string notification)
		{
			var fullName = GetFullName(evbelioNamespace, notification);
			// Same lock pattern as for command removal.
			lock (_notificationHandlers)
				_notificationHandlers.Remove(fullName);
			lock (_typedNotificationHandlers)
				_typedNotificationHandlers.Remove(fullName);
		}

		/// <summary>
		/// Gets the fully qualified name of a command or notification.
		/// </summary>
		/// <param name="evbelioNamespace">the evbelio namespace. Can be null.</param>
		/// <param name="name">the fully qualified name.</param>
		/// <returns>the fully qualified name.</returns>
		private static string GetFullName(string? evbelioNamespace, string name) => evbelioNamespace == null ? name : string.Concat(evbelioNamespace, ":", name);

		/// <summary>
		/// Gets a handle, either directly from a dictionary, or instantiated trough reflection from a typed dictionary.
		/// </summary>
		/// <typeparam name="T">the type of handler.</typeparam>
		/// <param name="handlers">the handlers to search for.</param>
		/// <param name="typedHandlers">the typed handlers to search for.</param>
		/// <param name="evbelioNamespace">the evbelio namespace of the command, can be null.</param>
		/// <param name="name">the name of the type to find.</param>
		/// <returns>the type.</returns>
		private static T? GetHandler<T>(IDictionary<string, T> handlers, IDictionary<string, Type> typedHandlers, string? evbelioNamespace, string name)
			where T : class
		{
			// Direct instances win; the typed dictionary is read only when no instance is
			// registered.
			var fullName = GetFullName(evbelioNamespace, name);
			T? handler;
			lock (handlers)
			{
				if (handlers.TryGetValue(fullName, out handler))
					return handler;
			}

			// Not found in the direct dictionary, look in the typed one.
			Type? type;
			lock (typedHandlers)
			{
				// Null here means an unknown name; callers treat it as unhandled.
				if (!typedHandlers.TryGetValue(fullName, out type))
					return null;
			}

			// A type without a default constructor throws here on every lookup, not when it was
			// registered.
			var constructor = type.GetConstructor(Type.EmptyTypes);
			if (constructor == null)
				throw new InvalidOperationException($"Type '{type}' doesn't have a default constructor.");

			// The as-cast yields null for a type of the wrong handler kind, which is reported as
			// an error rather than returned.
			handler = constructor.Invoke(new object[0]) as T;
			if (handler == null)
				throw new InvalidOperationException($"Type '{type}' doesn't implement IProtocolCommandHandler.");

			return handler;
		}

		#region Private Fields

		/// <summary>
		/// Keys are full names, "ns:name" or the bare name when the namespace is null.
		/// </summary>
		private readonly IDictionary<string, IProtocolCommandHandler> _commandHandlers = new Dictionary<string, IProtocolCommandHandler>();
		private readonly IDictionary<string, Type> _typedCommandHandlers = new Dictionary<string, Type>();
		private readonly IDictionary<string, IProtocolNotificationHandler> _notificationHandlers = new Dictionary<string, IProtocolNotificationHandler>();
		private readonly IDictionary<string, Type> _typedNotificationHandlers = new Dictionary<string, Type>();

		/// <summary>
		/// Adapts a delegate to the command handler interface so plain methods can be registered.
		/// </summary>
		private class AnonymousCommandHandler : IProtocolCommandHandler
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="AnonymousCommandHandler"/> class.
			/// </summary>
			/// <param name="asyncCommandHandler">an asynchronous command handling method.</param>
			/// <exception cref="ArgumentNullException">if the <paramref name="asyncCommandHandler"/> is null.</exception>
			public AnonymousCommandHandler(HandleAsyncCommandDelegate asyncCommandHandler)
			{
				if (asyncCommandHandler == null)
					throw new ArgumentNullException(nameof(asyncCommandHandler));

				_asyncCommandHandler = asyncCommandHandler;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="AnonymousCommandHandler"/> class.
			/// </summary>
			/// <param name="asyncCommandHandler">an asynchronous command handling method.</param>
			/// <exception cref="ArgumentNullException">if the <paramref name="asyncCommandHandler"/> is null.</exception>
			public AnonymousCommandHandler(SimpleHandleAsyncCommandDelegate asyncCommandHandler)
				: this(async (command, response, evbelioConnection, source) => await asyncCommandHandler(command, response, evbelioConnection, source).ConfigureAwait(false) ? CommandResponse.Handled : CommandResponse.Unhandled)
			{
			}

			/// <summary>
			/// Handles an XML Evbelio command on an asynchronous method on a Task.
			/// </summary>
			/// <param name="command">the XML element of the command.</param>
			/// <param name="response">the XML element of the response that has to be filled in by the handler. Can be null.</param>
			/// <param name="evbelioConnection">the protocol client from which this command comes from.</param>
			/// <param name="source">the source address of the message.</param>
			/// <returns>true if the command was successfully handled, or false if it should be discarded.</returns>
			public Task<CommandResponse> HandleXmlCommandAsync(XmlElement command, XmlElement response, EvbelioConnection evbelioConnection, EvbelioAddress source)
				=> _asyncCommandHandler(command, response, evbelioConnection, source);

			#region Private Fields

			private readonly HandleAsyncCommandDelegate _asyncCommandHandler;

			#endregion Private Fields
		}

		/// <summary>
		/// Adapts a delegate to the notification handler interface.
		/// </summary>
		private class AnonymousNotificationHandler : IProtocolNotificationHandler
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="AnonymousNotificationHandler"/> class.
			/// </summary>
			/// <param name="asyncNotificationDelegate">an asynchronous notification handling method.</param>
			/// <exception cref="ArgumentNullException">if the <paramref name="asyncNotificationDelegate"/> is null.</exception>
			public AnonymousNotificationHandler(HandleAsyncNotificationDelegate asyncNotificationDelegate)
			{
				// Checked here so a null delegate fails at registration instead of on the first
				// message.
				if (asyncNotificationDelegate == null)
					throw new ArgumentNullException(nameof(asyncNotificationDelegate));

				_asyncNotificationDelegate = asyncNotificationDelegate;
			}

			/// <summary>
			/// Handles a notification on an asynchronous method.
			/// </summary>
			/// <param name="notification">the XML element of the notification  message.</param>
			/// <param name="source">the source address of the notification message.</param>
			/// <param name="evbelioConnection">the protocol sender from which this notification comes from.</param>
			/// <returns>true if the notification was successfully handled, or false if it should be discarded.</returns>
			public Task<bool> HandleNotificationAsync(XmlElement notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
				=> _asyncNotificationDelegate(notification, source, evbelioConnection);

			#region Private Fields

			private readonly HandleAsyncNotificationDelegate _asyncNotificationDelegate;

			#endregion Private Fields
		}

		#endregion Private Fields
	}
}
