using System;

namespace Welneza.Rpc.Wcf.Bindings
{
    /// <summary>
    /// Names the contract that carries a contract's streams on the streaming binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = true)]
    public class StreamsInterfaceAttribute : Attribute
    {
        public StreamsInterfaceAttribute(Type streamsInterface)
        {
            StreamsInterface = streamsInterface;
        }

        public Type StreamsInterface { get; }
    }
}
