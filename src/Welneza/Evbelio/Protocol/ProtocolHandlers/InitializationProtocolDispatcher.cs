using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol.Commands;
using Welneza.Evbelio.Protocol.CommandCommon;
using Welneza.Evbelio.Protocol.Notifications;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// An implementation of a dispatcher for either the client or server to detect when a connect message is detected, proceeding with logon or sending the info message.
	/// </summary>
	public sealed class InitializationProtocolDispatcher : ProtocolDispatcher
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InitializationProtocolDispatcher"/> class
		/// </summary>
		/// <param name="handleGetInfo">the method to retrieve the remote machine info in a response to info request command.</param>
		/// <param name="handleInitialized">the method to call once the connection after connecting to a evbelio server.</param>
		/// <param name="cancellationToken">a cancellation token.</param>
		public InitializationProtocolDispatcher(Action<GetInfoRequest, GetInfoResponse>? handleGetInfo = default, Action<InitializedNotification>? handleInitialized = default, CancellationToken cancellationToken = default)
		{
			_handleGetInfo = handleGetInfo;
			_handleInitialized = handleInitialized;
			_cancellationToken = cancellationToken;

			// The namespace is null, so this is keyed by the bare name "GetInfo".
			AddCommandHandler(null, "GetInfo", OnGetInfoAsync);
			// Namespaces and names for these come from each type's notification attribute; a
			// missing attribute throws here.
			AddNotificationHandler<InitializedNotification>(OnInitializedAsync);
			AddNotificationHandler<ErrorNotification>(OnErrorAsync);
			AddNotificationHandler<LoginErrorNotification>(OnLoginErrorAsync);
		}

		/// <summary>
		/// Asynchronously waits for the client connection to be initialized, or failed.
		/// </summary>
		/// <returns>the initialized notification received once the client has successfully connected to the remote host.</returns>
		public async Task<InitializedNotification> WaitForConnectionAsync()
		{
			// Each waiter gets its own completion source, so several callers can wait on the same
			// connection.
			var taskCompletionSource = new TaskCompletionSource<InitializedNotification>();
			lock (_completionTasks)
			{
				// Under the lock, either the notification or an error has already arrived and the
				// source is completed now, or it is queued for the handler to complete; no arrival
				// is missed in between.
				if (_notification != null)
					taskCompletionSource.SetResult(_notification);
				else if (_exception != null)
					taskCompletionSource.SetException(_exception);
				else
					_completionTasks.Add(taskCompletionSource);
			}

			// The registration is never disposed, and a source already completed ignores the late
			// cancel because TrySetCanceled is used.
			_cancellationToken.Register(() => taskCompletionSource.TrySetCanceled());
			return await taskCompletionSource.Task.ConfigureAwait(false);
		}

		/// <summary>
		/// Called when the <see cref="GetInfoRequest"/> is received.
		/// </summary>
		/// <param name="xmlCommand">the command reveived.</param>
		/// <param name="xmlResponse">the response sent back.</param>
		/// <param name="evbelioConnection">the evbelio connection from which the request was received.</param>
		/// <param name="source">the source address from which the request was received.</param>
		/// <returns>true if handled.</returns>
		private Task<bool> OnGetInfoAsync(XmlElement xmlCommand, XmlElement xmlResponse, EvbelioConnection evbelioConnection, EvbelioAddress source)
		{
			// Cancelling the dispatcher makes the handler throw instead of answering.
			if (_cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();

			// Process the device info request.
			var request = new GetInfoRequest();
			request.ParseXml(xmlCommand);

			var info = new GetInfoResponse
			{
				TimestampUtc = DateTime.UtcNow
			};

			// Extract the application information.
			var entryAssembly = Assembly.GetEntryAssembly();
			if (entryAssembly != null)
			{
				info.ApplicationInfo = new ApplicationInfo
				{
					AssemblyName = entryAssembly.GetName().Name,
				};

				// Version fields stay unset when the entry assembly lacks these attributes.
				var versionAttribute = entryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
				if (versionAttribute != null)
					info.ApplicationInfo.Version = versionAttribute.Version;

				var informationalVersionAttribute = entryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
				if (informationalVersionAttribute != null)
					info.ApplicationInfo.Information = informationalVersionAttribute.InformationalVersion;
			}

			// Extract the platform.
			info.Platform = $"{Environment.OSVersion.Platform}:{Environment.OSVersion.VersionString}:{RuntimeInformation.FrameworkDescription}";

			// Fill in the blanks, letting us a delegate to complete the missing information.
			_handleGetInfo?.Invoke(request, info);

			info.CreateXml(xmlResponse);
			// The result is marked ok only after the response body has been written.
			EvbelioCommandHelper.SetResult(xmlResponse, "ok");
			return Task.FromResult(true);
		}

		/// <summary>
		/// Called when the <see cref="InitializedNotification"/> is received.
		/// </summary>
		/// <param name="notification">the notification received.</param>
		/// <param name="source">the source address from which the request was received.</param>
		/// <param name="evbelioConnection">the evbelio connection from which the request was received.</param>
		/// <returns>true if handled.</returns>
		private Task<bool> OnInitializedAsync(InitializedNotification notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
		{
			if (_cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();

			// Remote addresses & all set.
			evbelioConnection.Address = notification.Address;
			evbelioConnection.RemoteAddress = source;

			_handleInitialized?.Invoke(notification);

			lock (_completionTasks)
			{
				// Stored so that later calls to WaitForConnectionAsync complete at once.
				_notification = notification;
				foreach (var taskCompletionSource in _completionTasks)
					taskCompletionSource.TrySetResult(_notification);
				_completionTasks.Clear();
			}

			return Task.FromResult(true);
		}

		/// <summary>
		/// Called when the <see cref="ErrorNotification"/> is received.
		/// </summary>
		/// <param name="notification">the notification received.</param>
		/// <param name="source">the source address from which the request was received.</param>
		/// <param name="evbelioConnection">the evbelio connection from which the request was received.</param>
		/// <returns>true if handled.</returns>
		private Task<bool> OnErrorAsync(ErrorNotification notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
		{
			if (_cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();

			lock (_completionTasks)
			{
				// Only the code "invalid-credentials" is mapped; any other code becomes an unknown
				// result.
				var exception = new AuthorizedConnectException(notification.Code == "invalid-credentials" ? LogonResult.InvalidCredentials : LogonResult.Unknown);
				// Stored so that later calls to WaitForConnectionAsync fail at once.
				_exception = exception;
				foreach (var taskCompletionSource in _completionTasks)
					taskCompletionSource.TrySetException(exception);
				_completionTasks.Clear();
			}

			// The connection is disposed after waiters are failed, so they see the logon error
			// rather than a closed link.
			evbelioConnection.Dispose();
			return Task.FromResult(true);
		}

		/// <summary>
		/// Called when the <see cref="LoginErrorNotification"/> is received.
		/// </summary>
		/// <param name="notification">the notification received.</param>
		/// <param name="source">the source address from which the request was received.</param>
		/// <param name="evbelioConnection">the evbelio connection from which the request was received.</param>
		/// <returns>true if handled.</returns>
		private Task<bool> OnLoginErrorAsync(LoginErrorNotification notification, EvbelioAddress source, EvbelioConnection evbelioConnection)
		{
			if (_cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();

			lock (_completionTasks)
			{
				// The failed attempts and unlock time from the notification are handed on to the
				// waiter.
				var exception = new AuthorizedConnectException(notification.Result, notification.FailedLoginAttempts, notification.UnlockUtc);
				// Stored so that later calls to WaitForConnectionAsync fail at once.
				_exception = exception;
				foreach (var taskCompletionSource in _completionTasks)
					taskCompletionSource.TrySetException(exception);
				_completionTasks.Clear();
			}

			// Same order as for a generic error: fail the waiters, then drop the connection.
			evbelioConnection.Dispose();
			return Task.FromResult(true);
		}

		#region Private Fields

		private readonly Action<GetInfoRequest, GetInfoResponse>? _handleGetInfo;
		private readonly Action<InitializedNotification>? _handleInitialized;
		private readonly List<TaskCompletionSource<InitializedNotification>> _completionTasks = new List<TaskCompletionSource<InitializedNotification>>();
		private CancellationToken _cancellationToken;
		private InitializedNotification? _notification;
		private AuthorizedConnectException? _exception;

		#endregion Private Fields
	}
}
