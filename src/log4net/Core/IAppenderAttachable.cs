using System.Runtime.InteropServices;

using log4net.Appender;

namespace log4net.Core
{
	/// <summary>
	/// Interface for attaching appenders to objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Interface for attaching, removing and retrieving appenders.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IAppenderAttachable
	{
		/// <summary>
		/// Attaches an appender.
		/// </summary>
		/// <param name="appender">The appender to add.</param>
		/// <remarks>
		/// <para>
		/// If the appender is already in the list it won't be added again.
		/// </para>
		/// </remarks>
		void AddAppender(IAppender appender);

		/// <summary>
		/// Gets the appenders contained in this appender as an 
		/// <see cref="AppenderCollection"/>.
		/// </summary>
		/// <remarks>
		/// <para>If no appenders can be found, an empty collection is returned.</para>
		/// </remarks>
		/// <returns>A collection of the appenders in this appender.</returns>
		AppenderCollection Appenders {get; }

		/// <summary>
		/// Gets an attached appender with the specified name.
		/// </summary>
		/// <param name="name">The name of the appender to get.</param>
		/// <returns>
		/// The appender with the name specified, or <c>null</c> if no appender with the
		/// specified name is found.
		/// </returns>
		/// <remarks>
		/// <para>
		/// Lookup an attached appender by name.
		/// </para>
		/// </remarks>
		IAppender GetAppender(string name);

		/// <summary>
		/// Removes all attached appenders.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Removes and closes all attached appenders
		/// </para>
		/// </remarks>
		void RemoveAllAppenders();

		/// <summary>
		/// Removes an attached appender.
		/// </summary>
		/// <param name="appender">The appender to remove. The appender is not closed.</param>
		/// <returns>The appender removed from the list</returns>
		/// <remarks>
		/// <para>
		/// Removes the specified appender from the list of appenders.
		/// </para>
		/// </remarks>
		IAppender RemoveAppender(IAppender appender);

		/// <summary>
		/// Removes an attached appender with the matching name.
		/// </summary>
		/// <param name="name">The name of the appender to remove. The appender is not closed.</param>
		/// <returns>The appender removed from the list</returns>
		/// <remarks>
		/// <para>
		/// Removes the appender with matching name from the list of appenders.
		/// </para>
		/// </remarks>
		IAppender RemoveAppender(string name);
	}
}
