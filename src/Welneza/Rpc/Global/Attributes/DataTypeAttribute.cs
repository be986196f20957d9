using System;

namespace Welneza.Rpc.Global.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DataTypeAttribute : Attribute
    {
        public Type Type { get; }

        public DataTypeAttribute(Type type)
        {
            Type = type;
        }
    }
}
