/*
 * Gives a type a settable selection flag.
 */
namespace Welneza.Rpc.Global.Interfaces
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
