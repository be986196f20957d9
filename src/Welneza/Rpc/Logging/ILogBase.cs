/*
 * Members shared by operations and dependencies: their log context, added properties and metrics,
 * and an end marked by Fail or Success. Each end takes an optional result string that defaults to
 * null. The interface is also disposable.
 */
namespace Welneza.Rpc.Logging
{
    public interface ILogBase:
        System.IDisposable
    {
        ILogContext LogContext { get; }

        void AddProperty(string propertyName, object value);
        void AddMetric(string metric, double value);
        void Fail(string result = null);
        void Success(string result = null);
    }
}
