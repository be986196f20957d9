using System;
using Mapster;

namespace Welneza.Rpc.Global.Attributes
{
    /// <summary>
    /// Custom attribute added to properties used to tell a certain mapping to 
    /// ignore the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreForMappingAttribute : AdaptIgnoreAttribute
    {
    }
}
