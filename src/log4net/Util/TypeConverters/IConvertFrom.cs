using System;
using System.Runtime.InteropServices;

namespace log4net.Util.TypeConverters
{
	/// <summary>
	/// Supports conversion from one supported type to another.
	/// </summary>
	[ComVisible(false)]
	public interface IConvertFrom
	{
		/// <summary>
		/// Can the source type be converted to the type supported by this object
		/// </summary>
		/// <param name="sourceType">the type to convert</param>
		/// <returns>true if the conversion is possible</returns>
		/// <remarks>
		/// <para>Test if the <paramref name="sourceType"/> can be converted to the
		/// type supported by this converter.
		/// </para>
		/// </remarks>
		bool CanConvertFrom(Type sourceType);

		/// <summary>
		/// Convert the source object to the type supported by this object
		/// </summary>
		/// <param name="source">the object to convert</param>
		/// <returns>the converted object</returns>
		/// <remarks>
		/// <para>Converts the <paramref name="source"/> to the type supported
		/// by this converter.</para>
		/// </remarks>
		object ConvertFrom(object source);
	}

	/// <summary>
	/// Supports conversion from one supported type to another.
	/// </summary>
	[ComVisible(false)]
	public interface IConvertTo
	{
		/// <summary>
		/// Can the target type be converted from the type supported by this object
		/// </summary>
		/// <param name="targetType">the type to convert to</param>
		/// <returns>true if the conversion is possible</returns>
		/// <remarks>
		/// <para>Test if the type supported by this converter can be converted to 
		/// the <paramref name="targetType"/>
		/// </para>
		/// </remarks>
		bool CanConvertTo(Type targetType);

		/// <summary>
		/// Convert the type supported by this object to another type.
		/// </summary>
		/// <param name="source">The instance of the type supported by this object to convert.</param>
		/// <param name="targetType">the type to covert to</param>
		/// <returns>the converted object</returns>
		/// <remarks>
		/// <para>
		/// Converts the type supported by this converter
		/// to the <paramref name="targetType"/>.
		/// </para>
		/// </remarks>
		object ConvertTo(object source, Type targetType);
	}
}
