using System;

namespace Welneza.Rpc.Global.Attributes
{
    /// <summary>
    /// Custom attribute added to properties used to tell basic mapping to 
    /// ignore the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreForBasicMappingAttribute : Attribute
    {
    }
}
