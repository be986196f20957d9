/*
 * Lets a type report which RegexValidationType applies to it.
 */
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.Attributes
{
    public interface IRegexValidatable
    {
        RegexValidationType ValidationType { get; }
    }
}
