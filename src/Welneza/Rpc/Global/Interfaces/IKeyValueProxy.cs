/*
 * Client proxy for a string key-value store. It saves, removes and reads single values, or reads a
 * batch by a list of keys. It also exposes events for updates and deletions, each with its own
 * event-argument type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welneza.Rpc.Global.EventArgs;
using Welneza.Rpc.Global.Model;
using Welneza.Rpc.Wcf.Client;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IKeyValueProxy : IProxy
    {
        event EventHandler<KeyValueUpdatedEventArgs> OnKeyValueUpdated;
        event EventHandler<KeyValueDeletedEventArgs> OnKeyValueDeleted;

        Task SaveKeyValueAsync(KeyValueInfo keyValue);
        Task RemoveKeyValueAsync(string key);
        Task<string> GetKeyValueAsync(string key);
        Task<IList<KeyValueInfo>> GetKeyValuesAsync(IList<string> keys);
    }
}
