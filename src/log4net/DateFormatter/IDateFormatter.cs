using System;
using System.IO;
using System.Runtime.InteropServices;

namespace log4net.DateFormatter
{
	/// <summary>
	/// Render a <see cref="DateTime"/> as a string.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Interface to abstract the rendering of a <see cref="DateTime"/>
	/// instance into a string.
	/// </para>
	/// <para>
	/// See <see cref="AbsoluteTimeDateFormatter"/>, 
	/// <see cref="DateTimeDateFormatter"/> and
	/// <see cref="Iso8601DateFormatter"/>
	/// for example implementations.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IDateFormatter
    {
		/// <summary>
		/// Renders the date into a string. Format is defined by
		/// the implementation.
		/// </summary>
		/// <param name="dateToFormat">The date to render into a string.</param>
		/// <param name="writer">The writer to write to.</param>
		/// <remarks>
		/// <para>
		/// This method is called to format a date 
		/// into a string.
		/// </para>
		/// </remarks>
        void FormatDate(DateTime dateToFormat, TextWriter writer);
    }
}
