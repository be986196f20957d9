using System.Runtime.Remoting.Messaging;

namespace Welneza.Rpc.Logging
{
    /// <summary>
    /// Keeps the ambient LogContext in the logical call context, so it flows across await and
    /// into started tasks.
    /// </summary>
    public class CallContextStorage : IStorage
    {
        private const string Key = "Welneza.Rpc.Logging.LogContext";

        public LogContext Current
        {
            get => CallContext.LogicalGetData(Key) as LogContext;
            set => CallContext.LogicalSetData(Key, value);
        }
    }
}
