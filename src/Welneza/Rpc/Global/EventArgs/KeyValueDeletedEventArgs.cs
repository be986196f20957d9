/*
 * Event data carrying the deleted keys; the given list is stored as passed, without copying.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Global.EventArgs
{
    public class KeyValueDeletedEventArgs : System.EventArgs
    {
        public IList<string> DeletedKeys { get; }

        public KeyValueDeletedEventArgs(IList<string> deletedKeys)
        {
            DeletedKeys = deletedKeys;
        }
    }
}
