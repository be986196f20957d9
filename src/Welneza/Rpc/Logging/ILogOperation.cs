/*
 * An ILogBase for a named operation, with an id, a correlation vector, a call that requests a sub
 * correlation vector, and a parent operation.
 */
namespace Welneza.Rpc.Logging
{
    public interface ILogOperation:
        ILogBase,
        System.IDisposable
    {
        string OperationId { get; }
        string OperationName { get; }
        string CorrelationVector { get; }

        string RequestSubCorrelationVector();

        ILogOperation ParentOperation { get; }
    }
}
