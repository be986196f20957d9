/*
 * Contract for registering a helper and then handing work to a synchronization context through
 * Post or Send, each given an Action, a callback, or a callback with state.
 */
using System;
using System.Threading;

namespace Welneza.Common.Utility
{
  public interface ISynchronizationContextHelper
  {
    void Register();

    void Post(Action action);
    void Post(SendOrPostCallback sendOrPostCallback);
    void Post(SendOrPostCallback sendOrPostCallback, object state);

    void Send(Action action);
    void Send(SendOrPostCallback sendOrPostCallback);
    void Send(SendOrPostCallback sendOrPostCallback, object state);
  }
}
