/*
 * Generic event data holding a single value fixed at construction.
 */
using System;

namespace Welneza.Rpc.Global.EventArgs
{
	public class ValueEventArgs<TValue> : System.EventArgs
	{
		public TValue Value { get; }

		public ValueEventArgs(TValue value)
		{
			Value = value;
		}
	}
}
