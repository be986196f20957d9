using System;

namespace Welneza.Rpc.Global.Attributes
{
    /// <summary>
    /// Custom attribute used to tell mapster to ignore a property
    /// when the source and target type is the same.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MapsterIgnoreForSameType : Attribute
    {
    }
}
