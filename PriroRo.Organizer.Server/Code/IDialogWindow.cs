using System.Windows.Input;

namespace PriroRo.Organizer.Server.Code
{
    /// <summary>
    /// A view model shown in a dialog: the window sets the command that closes it with a result.
    /// </summary>
    public interface IDialogWindow
    {
        ICommand DialogResultCommand { get; set; }
    }
}
