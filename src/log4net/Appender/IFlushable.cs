using System.Runtime.InteropServices;

namespace log4net.Appender
{
	/// <summary>
	/// Defines a mechanism to request that an appender flushes any buffered data to its target
    /// and waits for this flush to complete.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Classes implementing this interface indicate that they are able to respond 
	/// to a request from the <see cref="Core.Repository.ILoggerRepository.Flush(int)"/> method, and 
    /// provide a way to confirm that any outstanding I/O has been completed.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IFlushable
    {
		/// <summary>
		/// This method requests that the appender flush any buffered data to its target and 
        /// waits for this flush to complete.
		/// </summary>
        /// <param name="millisecondsTimeout">The time to wait for the flush to complete</param>
        /// <returns>True if the flush succeeded before the mills timeout</returns>
		/// <remarks>
        /// <para>
        /// This method requests that the appender flush any buffered data to its target 
        /// and waits for this flush to complete. 
        /// </para> 
        /// </remarks>
		/// <seealso cref="Core.Repository.ILoggerRepository.Shutdown"/>
		bool Flush(int millisecondsTimeout);
	}
}
