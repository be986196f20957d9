using System.Runtime.InteropServices;

namespace log4net.Util
{
	/// <summary>
	/// A general two argument (void) delegate
	/// </summary>
	[ComVisible(false)]
	public delegate void TwoArgAction<T1, T2>(T1 t1, T2 t2);
}
