using System;
using System.Linq;
using System.Reflection;
using Welneza.Common.Utility.Helpers;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// Assembly based protocol dispatches, that scan the current AppDomain for loaded assemblies.
	/// </summary>
	public class AssemblyProtocolDispatcher : ProtocolDispatcher
	{
		/// <summary>
		/// Loads the current assemblies in the current AppDomain.
		/// </summary>
		/// <param name="registerLoadEvent">true to register on the <see cref="AppDomain.AssemblyLoad"/> event to load new assemblies.</param>
		/// <param name="ns">the specific evbelio namespace to load, or all the ones available.</param>
		public void LoadCurrentAssemblies(bool registerLoadEvent, string? ns = null)
		{
			// The handler is never removed, so calling this twice with true loads each later
			// assembly twice, and a second Add of the same name throws.
			if (registerLoadEvent)
				AppDomain.CurrentDomain.AssemblyLoad += (sender, args) => TryLoadAssembly(args.LoadedAssembly, ns);

			// Assemblies loaded between the subscription above and this loop may be loaded twice.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				TryLoadAssembly(assembly, ns);
		}

		/// <summary>
		/// Loads an assembly while scanning; one whose types cannot all load is logged by
		/// <see cref="LoadAssembly"/> and skipped, so the other assemblies are still scanned.
		/// </summary>
		private void TryLoadAssembly(Assembly assembly, string? ns)
		{
			try
			{
				LoadAssembly(assembly, ns);
			}
			catch (ReflectionTypeLoadException)
			{
			}
		}

		/// <summary>
		/// Loads the specified assembly trying to find all the evbelio commands (based on the namespace specified).
		/// </summary>
		/// <param name="assembly">the assembly to load. Cannot be null.</param>
		/// <param name="ns">the specific evbelio namespace to load, or all the ones available.</param>
		public void LoadAssembly(Assembly assembly, string? ns = null)
		{
			try
			{
				int commandsCount = 0, notificationsCount = 0;

				// To be candidate, the assembly has to reference the Evbelio assembly somewhere.
				var requiredAssemblyName = typeof(ProtocolAttribute).Assembly.FullName!;
				// Names are compared in full, version and key included, so an assembly built
				// against another version of the protocol assembly is skipped.
				if (string.Compare(assembly.FullName, requiredAssemblyName, StringComparison.InvariantCultureIgnoreCase) == 0
					|| assembly.GetReferencedAssemblies().Any(an => string.Compare(an.FullName, requiredAssemblyName, StringComparison.InvariantCultureIgnoreCase) == 0))
				{
					// Got an assembly implementing evbelio events, let's inspect it.
					foreach (var type in assembly.GetTypes())
					{
						// Only public types are scanned; a nested or internal handler is never
						// found.
						if (type.IsPublic)
						{
							// Find the evbelio protocol attributes, if any.
							var evbelioAttributes = ReflectionHelper.GetAttributes<ProtocolAttribute>(type, true);
							if (evbelioAttributes != null && evbelioAttributes.Any())
							{
								foreach (var evbelioAttribute in evbelioAttributes)
								{
									// With no namespace every attribute matches; otherwise the
									// match is exact and case-sensitive.
									if (string.IsNullOrEmpty(ns) || ns.Equals(evbelioAttribute.Namespace, StringComparison.InvariantCulture))
									{
										var interfaces = type.GetInterfaces();
										// A type implementing both interfaces is registered as
										// both a command and a notification under the same
										// mnemonic.
										if (interfaces.Contains(typeof(IProtocolCommandHandler)))
										{
											// Got an actual implementation for a command, let's add it.
											if (type.GetConstructor(Type.EmptyTypes) != null)
											{
												// Registered by type, so a new instance is built on
												// every lookup; a duplicate full name makes the
												// dictionary throw.
												AddCommandHandler(evbelioAttribute.Namespace, evbelioAttribute.Mnemonic, type);
												commandsCount++;

												if (_log.IsDebugEnabled)
													_log.Debug($"Assembly '{assembly.FullName}' implements command '{GetFullMnemonic(ns, evbelioAttribute.Mnemonic)}'.");
											}
											else
											{
												if (_log.IsWarnEnabled)
													_log.Warn($"Assembly '{assembly.FullName}' command handler type '{type.FullName}' doesn't have a default constructor and cannot be used.");
											}
										}

										if (interfaces.Contains(typeof(IProtocolNotificationHandler)))
										{
											// Got an actual implementation for a notification, let's add it.
											if (type.GetConstructor(Type.EmptyTypes) != null)
											{
												AddNotificationHandler(evbelioAttribute.Namespace, evbelioAttribute.Mnemonic, type);
												notificationsCount++;

												if (_log.IsDebugEnabled)
													_log.Debug($"Assembly '{assembly.FullName}' implements notification '{GetFullMnemonic(ns, evbelioAttribute.Mnemonic)}'.");
											}
											else
											{
												if (_log.IsWarnEnabled)
													_log.Warn($"Assembly '{assembly.FullName}' notification handler type '{type.FullName}' doesn't have a default constructor and cannot be used.");
											}
										}
									}
								}
							}
						}
					}

					if (_log.IsDebugEnabled)
						_log.Debug($"Assembly '{assembly.FullName}' implements {commandsCount} command and {notificationsCount} notification handlers (namespace: {(ns ?? "<global>")}).");
				}
			}
			catch (ReflectionTypeLoadException ex)
			{
				if (_log.IsErrorEnabled)
				{
					_log.Error($"Reflection exception while loading '{assembly.FullName}'.", ex);
					foreach (var loaderException in ex.LoaderExceptions)
						_log.Error("- Reflection exception.", loaderException);
				}

				// The error is logged and then rethrown, so a direct caller still sees it.
				throw;
			}
		}

		/// <summary>
		/// Gets the fully qualified name of the evbelio command.
		/// </summary>
		/// <param name="ns">the namespace. Can be null.</param>
		/// <param name="mnemonic">the mnemonic. Cannot be null.</param>
		/// <returns>the fully qualified name.</returns>
		private static string GetFullMnemonic(string? ns, string mnemonic) => ns != null ? ns + ":" + mnemonic : mnemonic;

		#region Private Fields

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod()?.DeclaringType!);

		#endregion Private Fields
	}
}
