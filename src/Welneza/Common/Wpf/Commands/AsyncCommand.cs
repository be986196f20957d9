/*
 * Wraps an asynchronous delegate as a WPF command. Execute starts the delegate only when
 * CanExecute allows it. The _running token source keeps CanExecute false until the delegate
 * finishes. CommandManager is asked to requery at the start and at the end, so bound controls
 * disable and then re-enable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welneza.Common.Utility.Async;

namespace Welneza.Common.Wpf.Commands
{
    /// <summary>
    /// Runs an asynchronous delegate; disabled while it runs, and requeried through the
    /// CommandManager.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<CancellationToken, Task> _execute;
        private readonly Func<bool> _canExecute;
        private CancellationTokenSource _running;

        public AsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // False while a run is in progress, so an Execute during a run is ignored; a missing
            // canExecute counts as true.
            return _running == null && (_canExecute == null || _canExecute());
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            ExecuteAsync().IgnoreTask();
        }

        private async Task ExecuteAsync()
        {
            using (_running = new CancellationTokenSource())
            {
                CommandManager.InvalidateRequerySuggested();
                try
                {
                    await _execute(_running.Token).ConfigureAwait(true);
                }
                finally
                {
                    // Cleared before the requery, also when the delegate throws, so the requeried
                    // CanExecute sees no run in progress.
                    _running = null;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }
    }
}
