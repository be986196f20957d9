/*
 * A model item with a Guid identity and a read-only EntityStateType.
 */
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IModelItem : IHasId
    {
        EntityStateType EntityState { get; }
    }
}
