using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PriroRo.Organizer.UserControls
{
    /// <summary>
    /// Which parts of the progress dialog are shown.
    /// </summary>
    public class ProgressDialogSettings
    {
        public ProgressDialogSettings(bool showSubLabel, bool showCancelButton, bool showProgressBarIndeterminate)
        {
            ShowSubLabel = showSubLabel;
            ShowCancelButton = showCancelButton;
            ShowProgressBarIndeterminate = showProgressBarIndeterminate;
        }

        public bool ShowSubLabel { get; private set; }
        public bool ShowCancelButton { get; private set; }
        public bool ShowProgressBarIndeterminate { get; private set; }
    }

    /// <summary>
    /// A modal window that runs an operation on a background worker while showing its progress.
    /// The operation reports through Current; a report with cancellation check ends the operation
    /// once the user has asked to cancel.
    /// </summary>
    public class ProgressDialog : Window
    {
        private readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        private readonly TextBlock subLabel = new TextBlock { Margin = new Thickness(0, 4, 0, 4) };
        private readonly ProgressBar progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100 };
        private readonly Button cancelButton = new Button { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        private bool completed;

        /// <summary>
        /// The dialog whose operation is running.
        /// </summary>
        public static ProgressDialog Current { get; private set; }

        private ProgressDialog(string label, ProgressDialogSettings settings)
        {
            Title = label;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            subLabel.Visibility = settings.ShowSubLabel ? Visibility.Visible : Visibility.Collapsed;
            cancelButton.Visibility = settings.ShowCancelButton ? Visibility.Visible : Visibility.Collapsed;
            progressBar.IsIndeterminate = settings.ShowProgressBarIndeterminate;
            cancelButton.Click += (sender, e) =>
            {
                cancelButton.IsEnabled = false;
                subLabel.Text = "Cancelling...";
                worker.CancelAsync();
            };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = label, FontWeight = FontWeights.Bold });
            panel.Children.Add(subLabel);
            panel.Children.Add(progressBar);
            panel.Children.Add(cancelButton);
            Content = panel;
            Closing += (sender, e) => e.Cancel = !completed;
            worker.ProgressChanged += (sender, e) =>
            {
                if (!progressBar.IsIndeterminate)
                    progressBar.Value = e.ProgressPercentage;
                if (e.UserState is string message)
                    subLabel.Text = message;
            };
        }

        public static ProgressDialogResult Execute(string label, Action operation, ProgressDialogSettings settings)
        {
            var dialog = new ProgressDialog(label, settings);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                dialog.Owner = Application.Current.MainWindow;
            ProgressDialogResult result = null;
            dialog.worker.DoWork += (sender, e) =>
            {
                try
                {
                    operation();
                }
                catch (OperationCanceledException) when (dialog.worker.CancellationPending)
                {
                    e.Cancel = true;
                }
            };
            dialog.worker.RunWorkerCompleted += (sender, e) =>
            {
                result = new ProgressDialogResult(e);
                dialog.completed = true;
                dialog.Close();
            };
            dialog.Loaded += (sender, e) => dialog.worker.RunWorkerAsync();
            Current = dialog;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                Current = null;
            }
            return result;
        }

        public void Report(string message)
        {
            worker.ReportProgress(0, message);
        }

        public void Report(int percent, string message)
        {
            worker.ReportProgress(percent, message);
        }

        /// <summary>
        /// Ends the operation with a cancellation once the user has asked for it.
        /// </summary>
        public void ReportWithCancellationCheck(string message)
        {
            if (worker.CancellationPending)
                throw new OperationCanceledException();
            Report(message);
        }

        public void ReportWithCancellationCheck(int percent, string message)
        {
            if (worker.CancellationPending)
                throw new OperationCanceledException();
            Report(percent, message);
        }
    }
}
