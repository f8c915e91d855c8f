/*
 * Copies every file directly inside the configured document directory into a new location on a
 * worker thread, reporting progress, then stores and saves the new path in the configuration.
 * Activation starts the copy, and the in-progress flag blocks closing until it ends. The copy then
 * closes the dialog itself, with true on success or false on error.
 */
using System.Threading;
using Caliburn.Micro;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace priroRo.Organizer.OP.Manager.ViewModels {
  public class ChangeDocumentStorageLocationViewModel : Screen {
    #region Fields

    private IEventAggregator _eventAggregator;

    private string _newDocumentStorageLocation;

    private bool _inProgress;

    private int _maximumProgress;

    private int _currentProgress;

    #endregion

    #region Constructors and Destructors

    public ChangeDocumentStorageLocationViewModel(IEventAggregator eventAggregator) {
    }

    #endregion

    #region Public Properties

    public string NewDocumentStorageLocation {
      get { return _newDocumentStorageLocation; }
      set { _newDocumentStorageLocation = value; }
    }

    #endregion

    #region Methods

    protected override async Task OnActivateAsync(CancellationToken cancellationToken) {
      // The copy runs on a worker thread, so activation returns at once and the dialog stays
      // responsive; it counts as in progress from here, so the dialog cannot close before it starts.
      this._inProgress = true;
      Task.Run(new Action(this.ChangeDocumentStorageLocation));
      await base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Refuses to close, with a message, while the copy runs; otherwise defers to the base check.
    /// </summary>
    public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken) {
      if (this._inProgress) {
        MessageBox.Show("This operation cannot be cancelled.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        return false;
      } else {
        return await base.CanCloseAsync(cancellationToken);
      }
    }

    /// <summary>
    /// The worker sets this to the file count and raises change notification, so a bound progress
    /// bar can scale.
    /// </summary>
    public int MaximumProgress {
      get { return _maximumProgress; }
      set {
        _maximumProgress = value;
        NotifyOfPropertyChange(() => MaximumProgress);
      }
    }

    public int CurrentProgress {
      get { return _currentProgress; }
      set {
        _currentProgress = value;
        NotifyOfPropertyChange(() => CurrentProgress);
      }
    }

    #endregion

    /// <summary>
    /// Subfolders are not copied and the originals stay in place. File.Copy does not overwrite, so
    /// a file already at the destination throws and lands in the catch, leaving the stored path
    /// unchanged.
    /// </summary>
    private void ChangeDocumentStorageLocation() {
      this._inProgress = true;
      try {
        var files = Directory.GetFiles(App.Configuration.DocumentDirectoryPath);
        // With 5 files, the maximum becomes 5 and CurrentProgress climbs from 0 to 5, one step per
        // copied file.
        MaximumProgress = files.Count();
        foreach (var file in files) {
          File.Copy(file, Path.Combine(this.NewDocumentStorageLocation, Path.GetFileName(file)));
          CurrentProgress++;
        }
        // The path is switched and written only after every copy has succeeded.
        App.Configuration.DocumentDirectoryPath = this.NewDocumentStorageLocation;
        App.Configuration.Write();
        // Cleared before TryCloseAsync, since CanCloseAsync would otherwise veto the close.
        this._inProgress = false;
        this.TryCloseAsync(true);
      } catch (Exception ex) {
        MessageBox.Show(ex.Message, "Error Changing Document Storage Location", MessageBoxButton.OK, MessageBoxImage.Hand);
        this._inProgress = false;
        this.TryCloseAsync(false);
      }
    }
  }
}
