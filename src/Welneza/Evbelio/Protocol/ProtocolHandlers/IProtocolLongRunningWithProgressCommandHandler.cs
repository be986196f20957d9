/*
 * Long-running command handler that additionally raises ProgressChanged events.
 */
using System;
using Welneza.Evbelio.Protocol.Commands;

namespace Welneza.Evbelio.Protocol.ProtocolHandlers
{
  public interface IProtocolLongRunningWithProgressCommandHandler : IProtocolLongRunningCommandHandler
  {
    event EventHandler<ProgressEventArgs> ProgressChanged;
  }
}
