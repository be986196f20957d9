/*
 * Environments the deployment contract lists and installs for; Obsolete is 0 and so the default.
 */
namespace Welneza.Rpc.Global.Types
{
    public enum SystemEnvironmentType
    {
        Obsolete = 0,
        Development = 1,
        Acceptance = 2,
        Production = 3
    }
}
