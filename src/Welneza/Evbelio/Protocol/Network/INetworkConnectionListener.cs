using System;
using System.Collections.Generic;

namespace Welneza.Evbelio.Protocol.Network
{
  //----------------------------------------------------------------------------
  /// <summary>
  /// Interface to a network connection listener.
  /// </summary>
  //----------------------------------------------------------------------------
  public interface INetworkConnectionListener
  {
    /// <summary>
    /// Start the listener operations.
    /// </summary>
    void Start();

    /// <summary>
    /// Stop the listener operations.
    /// </summary>
    /// <param name="closeAllConnections">
    /// When <c>true</c> all open connections will be closed too.
    /// </param>
    void Stop( bool closeAllConnections, bool closeImmediately );

    /// <summary>
    /// The list of available connections for this listener.
    /// </summary>
    IList<INetworkConnection> Connections { get; }

    /// <summary>
    /// Raised when a connection has been established.
    /// </summary>
    event EventHandler<NetworkConnectionEventArgs> ConnectionEstablished;

    /// <summary>
    /// Raised when a connection has been closed.
    /// </summary>
    event EventHandler<NetworkConnectionEventArgs> ConnectionClosed;
  }
}
