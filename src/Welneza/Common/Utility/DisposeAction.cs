using System;
using System.Threading;

namespace Welneza.Common.Utility
{
   /// <summary>
   /// Simple IDisposable, which executes an action at the end of a using block of code. Guarantees that the action is invoked only ONCE also in the case Dispose is called multiple times.
   /// </summary>
   public class DisposeAction : IDisposable
   {
      private readonly Action _disposeAction;
      private int _disposeCount;

      public DisposeAction(Action disposeAction)
      {
         _disposeAction = disposeAction;
      }

      public void Dispose()
      {
         // Interlocked.Increment lets only the first Dispose call run the action, even when calls
         // race on several threads.
         if (Interlocked.Increment(ref _disposeCount) == 1)
         {
            _disposeAction();
         }
      }
   }
}
