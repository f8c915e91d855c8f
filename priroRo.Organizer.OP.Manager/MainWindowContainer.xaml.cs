using MahApps.Metro.Controls;

namespace priroRo.Organizer.OP.Manager
{
    /// <summary>
    /// The window every view of the manager is shown in.
    /// </summary>
    public partial class MainWindowContainer : MetroWindow
    {
        public MainWindowContainer()
        {
            InitializeComponent();
        }
    }
}
