/*
 * Looks up one connection string by name, or all of them as a string dictionary.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IConnectionStringProvider
    {
        string Get(string name);
        IDictionary<string, string> GetAll();
    }
}
