using System;
using System.Windows.Input;

namespace iCareFone.DiscountPopup.ViewModels
{
    /// <summary>
    /// RelayCommand for MVVM pattern
    /// Provides execution and validation logic without parameters
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Initializes a new instance of the RelayCommand class
        /// </summary>
        /// <param name="execute">The action to execute</param>
        /// <param name="canExecute">The function to check if command can execute</param>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // Fails at construction rather than on the first Execute.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Tied to CommandManager.RequerySuggested, so WPF rechecks CanExecute on its own input
            // events; subscribers are held by that static event until they are removed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Determines whether this command can execute in its current state
        /// </summary>
        /// <param name="parameter">Not used in this implementation</param>
        /// <returns>True if this command can be executed; otherwise, false</returns>
        public bool CanExecute(object parameter)
        {
            // A command with no predicate can always execute.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Executes the action of this command
        /// </summary>
        /// <param name="parameter">Not used in this implementation</param>
        public void Execute(object parameter)
        {
            // The parameter is ignored, so any value passed from a binding has no effect.
            _execute();
        }
    }

    /// <summary>
    /// Generic RelayCommand for MVVM pattern with parameter support
    /// </summary>
    /// <typeparam name="T">The type of parameter</typeparam>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// Initializes a new instance of the RelayCommand class with parameter
        /// </summary>
        /// <param name="execute">The action to execute</param>
        /// <param name="canExecute">The function to check if command can execute</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Determines whether this command can execute in its current state
        /// </summary>
        /// <param name="parameter">The parameter to check</param>
        /// <returns>True if this command can be executed; otherwise, false</returns>
        public bool CanExecute(object parameter)
        {
            // A direct cast: when T is a value type and the parameter is null, or the parameter
            // has a different type, this throws InvalidCastException or NullReferenceException.
            return _canExecute == null || _canExecute((T)parameter);
        }

        /// <summary>
        /// Executes the action of this command
        /// </summary>
        /// <param name="parameter">The parameter to pass to the action</param>
        public void Execute(object parameter)
        {
            // The same cast rules apply; with T as object, any parameter, including null, passes
            // straight through.
            _execute((T)parameter);
        }
    }
}
