/*
 * Supplies a user name as a string.
 */
namespace Welneza.Rpc.Global.Interfaces
{
    public interface IUserProvider
    {
        string GetUserName();
    }
}
