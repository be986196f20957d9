using System;
using System.IO;
using System.Runtime.InteropServices;

namespace log4net.ObjectRenderer
{
	/// <summary>
	/// Implement this interface in order to render objects as strings
	/// </summary>
	/// <remarks>
	/// <para>
	/// Certain types require special case conversion to 
	/// string form. This conversion is done by an object renderer.
	/// Object renderers implement the <see cref="IObjectRenderer"/>
	/// interface.
	/// </para>
	/// </remarks>
	[ComVisible(false)]
	public interface IObjectRenderer
	{
		/// <summary>
		/// Render the object <paramref name="obj"/> to the
		/// writer as a string.
		/// </summary>
		/// <param name="rendererMap">The map used to lookup renderers</param>
		/// <param name="obj">the object to render to a string</param>
		/// <param name="writer">The writer to render to</param>
		/// <remarks>
		/// <para>
		/// Render the object <paramref name="obj"/> to a 
		/// string.
		/// </para>
		/// <para>
		/// The <paramref name="rendererMap"/> parameter is 
		/// provided to lookup and render other objects.
		/// </para>
		/// </remarks>
		void RenderObject(RendererMap rendererMap, object obj, TextWriter writer);
	}
}
