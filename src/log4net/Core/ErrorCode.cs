using System;
using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Defined error codes that can be passed to the <see cref="IErrorHandler"/> interface.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Values for the <c>errorCode</c> parameter of the <see cref="IErrorHandler.Error(string,Exception,ErrorCode)"/>
	/// method.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public enum ErrorCode
	{
		/// <summary>
		/// A general error
		/// </summary>
		GenericFailure = 0,
		/// <summary>
		/// Error while writing output
		/// </summary>
		WriteFailure = 1,
		/// <summary>
		/// Failed to flush file
		/// </summary>
		FlushFailure = 2,
		/// <summary>
		/// Failed to close file
		/// </summary>
		CloseFailure = 3,
		/// <summary>
		/// Unable to open output file
		/// </summary>
		FileOpenFailure = 4,
		/// <summary>
		/// No layout set
		/// </summary>
		MissingLayout = 5,
		/// <summary>
		/// Failed to parse address
		/// </summary>
		AddressParseFailure = 6
	}
}
