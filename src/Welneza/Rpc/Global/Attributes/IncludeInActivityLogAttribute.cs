using System;

namespace Welneza.Rpc.Global.Attributes
{
    /// <summary>
    /// Used to tell if we should include this property in the ActivityLog
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncludeInActivityLogAttribute : Attribute
    {
    }
}
