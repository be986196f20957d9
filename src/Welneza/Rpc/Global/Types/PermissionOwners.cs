/*
 * Combinable owner bits; for example, Deployment and User together give 5.
 */
using System;

namespace Welneza.Rpc.Global.Types
{
    [Flags]
    public enum PermissionOwners
    {
        None = 0,
        Deployment = 1,
        PermissionExtractor = 2,
        User = 4
    }
}
