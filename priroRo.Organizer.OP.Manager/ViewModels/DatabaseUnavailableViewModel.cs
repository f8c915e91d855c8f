/*
 * Empty Caliburn.Micro screen whose behavior all comes from the Screen base class.
 */
namespace priroRo.Organizer.OP.Manager.ViewModels
{
    using Caliburn.Micro;

    public class DatabaseUnavailableViewModel : Screen
    {
        public DatabaseUnavailableViewModel()
        {
        }
    }
}
