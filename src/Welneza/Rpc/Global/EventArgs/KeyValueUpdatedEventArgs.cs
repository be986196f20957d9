/*
 * Event data carrying updated key/value entries; the given list is stored as is, not copied.
 */
using System;
using System.Collections.Generic;

using Welneza.Rpc.Global.Model;

namespace Welneza.Rpc.Global.EventArgs
{
	public class KeyValueUpdatedEventArgs : System.EventArgs
	{
		public IList<KeyValueInfo> UpdatedKeyValues { get; }

		public KeyValueUpdatedEventArgs(IList<KeyValueInfo> updatedKeys)
		{
			UpdatedKeyValues = updatedKeys;
		}
	}
}
