/*
 * ICommand implementation that forwards Execute and CanExecute to delegates supplied at
 * construction, for binding view-model actions to WPF controls. Without a predicate the command
 * can always execute. CanExecuteChanged subscribers are handed to CommandManager.RequerySuggested,
 * so WPF re-evaluates CanExecute whenever it suggests a requery, not on an explicit raise.
 */
using System;
using System.Windows.Input;

namespace PriroRo.Organizer.Server.Code
{    
    public class RelayCommand : ICommand
    {
        #region Fields        

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;

        #endregion // Fields 

        #region Constructors        

        /// <summary>
        /// Passes a null predicate, so CanExecute always returns true for this command.
        /// </summary>
        public RelayCommand(Action<object> execute): this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action is rejected at construction, so Execute never needs a null check.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors 

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion // ICommand Members 
    }
}
