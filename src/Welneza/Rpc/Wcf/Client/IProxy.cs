/*
 * Reports whether a client proxy is configured and connected, and exposes Connected and
 * Disconnected events.
 */
using System;

namespace Welneza.Rpc.Wcf.Client
{
    public interface IProxy
    {
        event EventHandler Connected;
        event EventHandler Disconnected;

        bool IsConnected { get; }
        bool IsConfigured { get; }
    }
}
