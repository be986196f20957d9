using System;
using System.IO;

namespace Welneza.Evbelio.Protocol.Network
{
  //----------------------------------------------------------------------------
  /// <summary>
  /// Interface to a network connection.
  /// </summary>
  //----------------------------------------------------------------------------
  public interface INetworkConnection
  {
    /// <summary>
    /// Local IP address.
    /// </summary>
    string LocalIp { get; }

    /// <summary>
    /// Local end point
    /// </summary>
    string LocalEndPoint { get; }

    /// <summary>
    /// Remote IP address.
    /// </summary>
    string RemoteIp { get; }

    /// <summary>
    /// Remote end point
    /// </summary>
    string RemoteEndPoint { get; }

    /// <summary>
    /// Connection details in string format
    /// </summary>
    string ConnectionDetails { get; }

    /// <summary>
    /// The timestamp that this connection was established.
    /// </summary>
    DateTime ConnectionTimeStampUtc { get; }

    /// <summary>
    /// The timestamp of when the last data was received on this connection.
    /// </summary>
    DateTime? LastReceivedTimeStampUtc { get; }

    /// <summary>
    /// Close the connection.
    /// </summary>
    void Close( bool closeImmediately );

    /// <summary>
    /// Stream of data for the connection.
    /// </summary>
    Stream Stream { get; }

    /// <summary>
    /// Is this connection is still valid.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Raised when connection has been closed.
    /// </summary>
    event EventHandler ConnectionClosed;

    /// <summary>
    /// Number of bytes received.
    /// </summary>
    long BytesRead { get; }

    /// <summary>
    /// Number of bytes sent.
    /// </summary>
    long BytesWritten { get; }
  }
}
