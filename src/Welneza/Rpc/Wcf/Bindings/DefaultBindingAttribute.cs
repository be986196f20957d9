using System;
using System.ServiceModel.Channels;

namespace Welneza.Rpc.Wcf.Bindings
{
    /// <summary>
    /// Names the binding a contract is served and called with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = true)]
    public class DefaultBindingAttribute : Attribute
    {
        public DefaultBindingAttribute(Type bindingType)
        {
            BindingType = bindingType;
        }

        public Type BindingType { get; }

        /// <summary>
        /// A new binding on each call, so a caller may change it.
        /// </summary>
        public Binding GetInstance()
        {
            return (Binding)Activator.CreateInstance(BindingType);
        }
    }
}
