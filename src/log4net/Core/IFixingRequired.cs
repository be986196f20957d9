using System.Runtime.InteropServices;

namespace log4net.Core
{
	/// <summary>
	/// Interface that can be used to cause a <see cref="LoggingEvent"/>
	/// to include a fixed version of the object.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Some objects are mutable and will change state after they are logged. 
	/// If the internal fields of the object are being logged then
	/// a cached fixed version of the messager object could be required instead.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IFixingRequired
	{
		/// <summary>
		/// Return the object in a fixed form.
		/// </summary>
		/// <returns>The fixed form of the object.</returns>
		/// <remarks>
		/// <para>
		/// This method is used to return the fixed form of the object to be logged
		/// by the logging framework.
		/// </para>
		/// </remarks>
		object GetFixedObject();
	}
}
