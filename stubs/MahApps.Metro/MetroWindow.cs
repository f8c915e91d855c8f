// Stand-in for MahApps.Metro (not served by any registry): the Metro-styled window is a plain WPF
// window here.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
