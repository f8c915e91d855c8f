using System.Windows;
using System.Windows.Controls;

namespace priroRo.Organizer.OP.Manager.Views {
  /// <summary>
  /// Interaction logic for ChangeDocumentStorageLocationView.xaml
  /// </summary>
  public partial class ChangeDocumentStorageLocationView : UserControl {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="ChangeDocumentStorageLocationView"/> class.
    /// </summary>
    public ChangeDocumentStorageLocationView() {
      // Loads the XAML layout; the progress bar's maximum is bound to MaximumProgress on the view
      // model.
      this.InitializeComponent();
    }

    #endregion
  }
}
