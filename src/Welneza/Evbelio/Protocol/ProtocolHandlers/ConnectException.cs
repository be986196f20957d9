using System;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// Exception thrown when the server cannot hear a client connection, with a transmitted error code.
	/// </summary>
	public class ConnectException : Exception
	{
		/// <summary>
		/// The error code.
		/// </summary>
		public string ErrorCode { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectException"/> class.
		/// </summary>
		/// <param name="message">the error message.</param>
		/// <param name="errorCode">the error code.</param>
		public ConnectException(string message, string errorCode)
			: base(message)
		{
			// The error code travels apart from the message, so callers can branch on it without
			// parsing text.
			ErrorCode = errorCode;
		}
	}
}
