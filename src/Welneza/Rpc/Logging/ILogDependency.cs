/*
 * An ILogBase that also records a dependency by type and name, with command and instance left null
 * unless StartDependency is given them.
 */
namespace Welneza.Rpc.Logging
{
    public interface ILogDependency:
        ILogBase,
        System.IDisposable
    {
        string Type { get; }
        string Name { get; }
        string Command { get; }
        string Instance { get; }
    }
}
