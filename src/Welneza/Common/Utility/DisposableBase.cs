/*
 * Makes disposal happen once. The first Dispose call sets a flag atomically and runs the derived
 * Dispose(true), and later calls from any thread return at once. CheckDisposed then lets derived
 * members throw ObjectDisposedException.
 */
using System;

namespace Welneza.Common.Utility
{
    /// <summary>
    /// Dispose pattern: Dispose(bool) runs once, whatever the number of Dispose calls.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private int _disposed;

        public bool IsDisposed => _disposed != 0;

        public void Dispose()
        {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);

        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
