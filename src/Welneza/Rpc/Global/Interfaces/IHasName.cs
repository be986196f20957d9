/*
 * Adds a settable name to the Guid identity from IHasId.
 */
namespace Welneza.Rpc.Global.Interfaces
{
    public interface IHasName : IHasId
    {
        string Name { get; set; }
    }
}
