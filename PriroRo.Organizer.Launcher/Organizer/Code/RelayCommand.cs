using System;
using System.Windows.Input;

namespace PriroRo.Organizer.Code
{
    /// <summary>
    /// A command that runs an action with its parameter (the dialogs close through one).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    /// <summary>
    /// A view model shown in a dialog: the window sets the command that closes it with a result.
    /// </summary>
    public interface IDialogWindow
    {
        ICommand DialogResultCommand { get; set; }
    }
}
