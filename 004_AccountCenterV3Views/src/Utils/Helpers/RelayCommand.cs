/*
 * Wraps an action and an optional guard as a WPF command that takes no parameter. Buttons learn
 * when to requery CanExecute from CommandManager's global RequerySuggested event, not from the
 * command itself.
 */
using System;
using System.Windows.Input;

namespace AccountCenterV3.Utils.Helpers
{
    /// <summary>
    /// Command without parameter; CanExecute is requeried through CommandManager.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go onto the global event, so any requery re-checks every bound command.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a guard the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // The parameter is ignored.
            _execute();
        }

        /// <summary>
        /// Asks WPF to query CanExecute again, on the UI thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CommandManagerHelper.InvalidateRequerySuggested();
        }
    }
}
