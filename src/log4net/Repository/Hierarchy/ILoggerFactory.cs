using System.Runtime.InteropServices;

using log4net.Core;

namespace log4net.Repository.Hierarchy
{
	/// <summary>
	/// Factory for creating <see cref="Logger"/> objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// An example logger factory could be in its most simple form
	/// just create a new object of the <see cref="Logger"/> class:
	/// </para>
	/// 	<code lang="C#">
	/// public class SimpleLoggerFactory : ILoggerFactory
	/// {
	///     public virtual Logger CreateLogger(ILoggerRepository repository, string name) 
	///     {
	///         return new Logger(repository, name) ;
	///     }
	/// }
	/// </code>
	/// </remarks>
	[ComVisible(false)]
	public interface ILoggerFactory
	{
		/// <summary>
		/// Create a new <see cref="Logger"/> instance.
		/// </summary>
		/// <param name="repository">The <see cref="Repository.ILoggerRepository"/> that will be the parent of the Logger</param>
		/// <param name="name">The name of logger to create.</param>
		/// <returns>The new logger instance of a sub class of <see cref="Logger"/>.</returns>
		/// <remarks>
		/// <para>
		/// Create a new <see cref="Logger"/> instance.
		/// </para>
		/// </remarks>
		Logger CreateLogger(ILoggerRepository repository, string name);
	}
}
