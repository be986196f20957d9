/*
 * IUpdatable copies from a source of type T and is contravariant, so an updater for a base type
 * fits derived sources; IUpdate refreshes asynchronously.
 */
using System.Threading.Tasks;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IUpdatable<in T>
    {
        void Update(T source);
    }

    public interface IUpdate
    {
        Task UpdateAsync();
    }
}
