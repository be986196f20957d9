/*
 * Runs actions on one captured SynchronizationContext. Register stores
 * SynchronizationContext.Current once, and every Post and Send first checks that this happened,
 * throwing otherwise. When the caller is already on the captured context, the action runs inline
 * on the calling thread; otherwise Post queues it to that context and Send hands it over and
 * waits. GetInstance creates and registers in one step, so it must be called on the thread whose
 * context should be captured.
 */
using System;
using System.Threading;

namespace Welneza.Common.Utility
{
    public class SynchronizationContextHelper : ISynchronizationContextHelper
    {
        /// <summary>
        /// Null until Register runs; it is set only once, since a second Register call throws.
        /// </summary>
        private SynchronizationContext _synchronizationContext;

        #region ISynchronizationContextHelper members
        void ISynchronizationContextHelper.Register()
        {
            if (_synchronizationContext != null)
                throw new InvalidOperationException("SynchronizationContext is already registered");
            if (SynchronizationContext.Current == null)
                throw new InvalidOperationException("SynchronizationContext.Current is null");
            _synchronizationContext = SynchronizationContext.Current;
        }

        public void Post(Action action)
        {
            EnsureRegistered();
            // Reference comparison with the captured context. When they match, the action runs
            // synchronously right here, so Post does not defer it in that case.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                action();
            }
            else
            {
                _synchronizationContext.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// The interface overload without state forwards null as the callback's state.
        /// </summary>
        void ISynchronizationContextHelper.Post(SendOrPostCallback sendOrPostCallback)
        {
            Post(sendOrPostCallback, null);
        }

        public void Post(SendOrPostCallback sendOrPostCallback, Object state)
        {
            EnsureRegistered();
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                sendOrPostCallback(state);
            }
            else
            {
                _synchronizationContext.Post(sendOrPostCallback, state);
            }
        }

        public void Send(Action action)
        {
            EnsureRegistered();
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                action();
            }
            else
            {
                // The context's Send runs the action on that context and returns only after it has
                // finished.
                _synchronizationContext.Send(_ => action(), null);
            }
        }

        void ISynchronizationContextHelper.Send(SendOrPostCallback sendOrPostCallback)
        {
            Send(sendOrPostCallback, null);
        }

        public void Send(SendOrPostCallback sendOrPostCallback, Object state)
        {
            EnsureRegistered();
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                sendOrPostCallback(state);
            }
            else
            {
                _synchronizationContext.Send(sendOrPostCallback, state);
            }
        }
        #endregion

        private void EnsureRegistered()
        {
            if (_synchronizationContext == null)
            {
                throw new InvalidOperationException("SynchronizationContext is not yet registered!");
            }
        }

        /// <summary>
        /// Creates a new Instance of SynchronizationContextHelper and registers it to the current SynchronizationContext.
        /// This means the Instance can then send and post action to this context afterwards.
        /// To achieve this you always have to call this method from the main thread.
        /// </summary>
        /// <returns>ISynchronizationContextHelper</returns>
        public static ISynchronizationContextHelper GetInstance()
        {
            ISynchronizationContextHelper instance = new SynchronizationContextHelper();
            // Register is an explicit interface member, so it can only be called through the
            // interface-typed variable.
            instance.Register();
            return instance;
        }
    }
}
