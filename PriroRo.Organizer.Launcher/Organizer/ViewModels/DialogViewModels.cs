using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using PriroRo.Organizer.Code;
using PriroRo.Organizer.Commands;
using PriroRo.Organizer.Models;

namespace PriroRo.Organizer.ViewModels
{
    /// <summary>
    /// The licence dialog. No licence source is in the tree, so no licence is found and the dialog
    /// can only be closed, which ends the program.
    /// </summary>
    public class ValidateLicenseViewModel : ViewModelBase, IDialogWindow
    {
        public ValidateLicenseViewModel()
        {
            CloseCommand = new DelegateCommand(() => DialogResultCommand.Execute(false));
        }

        public string Message
        {
            get { return "No valid licence of " + ApplicationLicense.ProductName + " was found on this computer."; }
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand DialogResultCommand { get; set; }
    }

    /// <summary>
    /// Signs in to an on-premise, enterprise or cloud server.
    /// </summary>
    public class ServerConnectionViewModel : ViewModelBase, IDialogWindow
    {
        private string error;

        public ServerConnectionViewModel()
        {
            Kinds = (ServerKind[])Enum.GetValues(typeof(ServerKind));
            Address = "http://localhost:5610";
            ConnectCommand = new DelegateCommand(OnConnect);
            CancelCommand = new DelegateCommand(() => DialogResultCommand.Execute(false));
        }

        public ServerKind[] Kinds { get; private set; }
        public ServerKind Kind { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public string Error
        {
            get { return error; }
            private set { error = value; OnPropertyChanged("Error"); }
        }

        public ICommand ConnectCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand DialogResultCommand { get; set; }

        private void OnConnect()
        {
            string errors;
            if (DataAccess.Connect(Kind, Address, UserName, Password, out errors))
                DialogResultCommand.Execute(true);
            else
                Error = string.IsNullOrWhiteSpace(errors) ? "The server refused the sign-in or could not be reached." : errors;
        }
    }

    public class SplashViewModel : ViewModelBase
    {
        public string ProductName
        {
            get { return ApplicationLicense.ProductName; }
        }
    }

    /// <summary>
    /// The crash report: shown with the shell, or sent to the vendor's error-report service.
    /// </summary>
    public class ErrorReportingViewModel : ViewModelBase, IDialogWindow
    {
        public ErrorReportingViewModel(string reportPath)
        {
            ReportPath = reportPath;
            ShowReportCommand = new DelegateCommand(() => Process.Start(ReportPath));
            SendReportCommand = new DelegateCommand(() =>
            {
                var client = new PriroRo.Pdf.Converter.Registration.RegistrationServiceClient();
                try
                {
                    client.ReportError(File.ReadAllText(ReportPath));
                    client.Close();
                }
                catch
                {
                    // A failed read or send aborts the channel instead of leaving it open.
                    client.Abort();
                    throw;
                }
                DialogResultCommand.Execute(true);
            });
        }

        public string ReportPath { get; private set; }
        public ICommand ShowReportCommand { get; private set; }
        public ICommand SendReportCommand { get; private set; }
        public ICommand DialogResultCommand { get; set; }
    }
}
