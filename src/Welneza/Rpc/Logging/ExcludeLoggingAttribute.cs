using System;

namespace Welneza.Rpc.Logging
{
    /// <summary>
    /// Prevent class or method from being logged
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExcludeLoggingAttribute : Attribute
    {
    }
}
