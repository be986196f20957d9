/*
 * Carries the network connection that an event reports, set once at construction and exposed
 * read-only.
 */
using System;

namespace Welneza.Evbelio.Protocol.Network
{
    /// <summary>
    /// Event Args for <see cref="IConnectionListener"/>.
    /// </summary>
    public class NetworkConnectionEventArgs : EventArgs
    {
        public NetworkConnectionEventArgs(INetworkConnection connection)
        {
            Connection = connection;
        }

        public INetworkConnection Connection { get; }
    }
}
