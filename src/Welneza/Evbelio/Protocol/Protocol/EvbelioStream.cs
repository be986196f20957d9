using System;
using System.Threading.Tasks;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Async;

namespace Welneza.Evbelio.Protocol.Protocol
{
	/// <summary>
	/// Implements a Evbelio stream.
	/// </summary>
	public class EvbelioStream : DisposableBase
	{
		/// <summary>
		/// Raised the socket has been disconnected by the client or remote host.
		/// </summary>
		public event EventHandler? Closed;

		/// <summary>
		/// The source address.
		/// </summary>
		public EvbelioAddress Source { get; }

		/// <summary>
		/// The destination address.
		/// </summary>
		public EvbelioAddress Destination { get; }

		/// <summary>
		/// The namespace of this stream.
		/// </summary>
		public string Namespace { get; }

		/// <summary>
		/// The compression format used for this stream.
		/// </summary>
		public StreamCompression Compression { get; }

		/// <summary>
		/// The stream id.
		/// </summary>
		public int StreamId { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EvbelioStream"/> class.
		/// </summary>
		/// <param name="evbelioConnection">the evbelio connection. Cannot be null.</param>
		/// <param name="destination">the destination address.</param>
		/// <param name="ns">the evbelio namespace. Cannot be null.</param>
		/// <param name="compression">the compression format of the stream.</param>
		/// <param name="streamId">the stream id number.</param>
		public EvbelioStream(BaseEvbelioConnection evbelioConnection, EvbelioAddress destination, string ns, StreamCompression compression, int streamId)
		{
			_evbelioConnection = evbelioConnection;
			// The source is read once here, so a later change to the connection's address does not
			// show on this stream.
			Source = evbelioConnection.Address;
			Destination = destination;
			Namespace = ns;
			Compression = compression;
			StreamId = streamId;
		}

		/// <summary>
		/// Sends a evbelio buffer to the remote source, that will be containerized in an XML envelope and sent
		/// to the destination using this stream.
		/// </summary>
		/// <param name="evbelioBuffer">a evbelio buffer to send. The buffer can be moved inside into an intermediary buffer, and shouldn't be used until it's returned.</param>
		/// <param name="length">the length of data in the buffer.</param>
		/// <returns>a task to wait for the buffer to be successfully sent.</returns>
		public Task SendEvbelioBufferAsync(EvbelioBuffer evbelioBuffer, int length)
		{
			// A disposed stream has no connection left, so the send must not reach the null field
			// below.
			CheckDisposed();
			return _evbelioConnection!.SendStreamDataAsync(this, evbelioBuffer, length);
		}

		/// <summary>
		/// Disposes the underlying connection.
		/// </summary>
		/// <param name="disposing">true if disposing.</param>
		protected override void Dispose(bool disposing)
		{
			if (_evbelioConnection != null)
			{
				// Freeing is started without waiting; a failure is only logged through the
				// continuation, never thrown to the disposer.
				_evbelioConnection.FreeStreamAsync(StreamId, true).ContinueWith(task =>
				{
					if (_log.IsErrorEnabled)
						_log.Error($"Unable to dispose the stream.", task.Exception!);
				}, TaskContinuationOptions.OnlyOnFaulted).IgnoreTask();
				// Clearing the field makes a second dispose skip the free and the Closed event, so
				// both happen at most once.
				_evbelioConnection = null;
				Closed?.Invoke(this, EventArgs.Empty);
			}
		}

		#region Private Fields

		/// <summary>
		/// The logger is named after the declaring type, found through reflection on the running
		/// method.
		/// </summary>
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod()?.DeclaringType!);
		private BaseEvbelioConnection? _evbelioConnection;

		#endregion Private Fields
	}
}
