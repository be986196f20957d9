/*
 * Async callback that takes a block's source connection, namespace, addresses and byte count, and
 * returns a list of connections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welneza.Evbelio.Protocol.Protocol
{
  public delegate Task<IList<BaseEvbelioConnection>> BlockRoutingDelegateAsync(BaseEvbelioConnection sourceConnection, string ns, EvbelioAddress source, EvbelioAddress destination, long bytes);
}
