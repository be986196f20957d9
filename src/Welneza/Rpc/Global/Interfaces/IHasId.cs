/*
 * Gives a type a settable Guid identity; IHasName and IModelItem build on it.
 */
using System;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IHasId
    {
        Guid Id { get; set; }
    }
}
