/*
 * Supplies one read-only CultureInfo.
 */
using System.Globalization;

namespace Welneza.Rpc.Wcf.Behaviors
{
    public interface ICultureProvider
    {
        CultureInfo Culture { get; }
    }
}
