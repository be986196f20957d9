using System.Runtime.InteropServices;

using log4net.Repository;

namespace log4net.Core
{
	/// <summary>
	/// Provides the <see cref="ILogger"/> interface for the <see cref="ILoggerWrapper"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This is a pass through interface. The <see cref="ILoggerWrapper"/> forwards
	/// calls to the <see cref="ILogger"/> object.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface ILoggerWrapper
	{
		/// <summary>
		/// Get the implementation underlying this wrapper
		/// </summary>
		/// <remarks>
		/// <para>
		/// Get the implementation underlying this wrapper
		/// </para>
		/// </remarks>
		ILogger Logger { get; }
	}
}
