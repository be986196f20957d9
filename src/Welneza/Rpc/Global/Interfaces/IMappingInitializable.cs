/*
 * Marks a type whose setup runs through a parameterless Initialize call.
 */
namespace Welneza.Rpc.Global.Interfaces
{
    public interface IMappingInitializable
    {
        void Initialize();
    }
}
