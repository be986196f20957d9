using System;
using Welneza.Evbelio.Common;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
	/// <summary>
	/// Exception thrown when an authorized connection cannot bet made by the client because of an authorization issue.
	/// </summary>
	public class AuthorizedConnectException : Exception
	{
		/// <summary>
		/// The result reason.
		/// </summary>
		public LogonResult Result { get; }

		/// <summary>
		/// The amount of failed login attempts (only with a LogonResult.AccountLocked).
		/// </summary>
		public int FailedLoginAttempts { get; }

		/// <summary>
		/// The unlock UTC time, if any.
		/// </summary>
		public DateTime? UnlockUtc { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorizedConnectException"/> class.
		/// </summary>
		/// <param name="result">the login failure result.</param>
		/// <param name="failedLoginAttempts">the amount of failed login attempts.</param>
		/// <param name="unlockUtc">the unlock time in UTC, if any.</param>
		public AuthorizedConnectException(LogonResult result, int failedLoginAttempts = 0, DateTime? unlockUtc = default)
			: base($"Unable to connect: {result}")
		{
			// The message is built from the result alone; the attempts and unlock time are kept
			// only as properties.
			Result = result;
			// Only meaningful with an account-locked result; other callers leave it at zero.
			FailedLoginAttempts = failedLoginAttempts;
			UnlockUtc = unlockUtc;
		}
	}
}
