using System;

namespace Welneza.Rpc.Global.Attributes
{
    /// <summary>
    /// Used to tell if we should exclude this property from being logged to the ActivityLog
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExcludeFromActivityLogAttribute : Attribute
    {
    }
}
