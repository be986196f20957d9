/*
 * Command handler that also exposes a result string, a Stopped event and an async stop call.
 */
using System;
using System.Threading.Tasks;
using Welneza.Evbelio.Protocol.Commands;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
  public interface IProtocolLongRunningCommandHandler : IProtocolCommandHandler
  {
    string Result { get; }

    event EventHandler<CommandStoppedEventArgs> Stopped;

    Task StopAsync();
  }
}
