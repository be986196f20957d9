/*
 * Settable holder for a CultureInfo that implements ICultureProvider.
 */
using System.Globalization;
using Welneza.Rpc.Wcf.Behaviors;

namespace Welneza.Rpc.Global.Helpers
{
    public class CultureProvider : ICultureProvider
    {
        public CultureInfo Culture { get; set; }
    }
}
