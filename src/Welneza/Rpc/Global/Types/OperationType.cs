/*
 * Combinable operation bits; for example, Read and Edit together give 3.
 */
using System;

namespace Welneza.Rpc.Global.Types
{
    [Flags]
    public enum OperationType
    {
        None = 0,
        Read = 1,
        Edit = 2,
        Create = 4,
        Delete = 8,
        Action = 16
    }
}
