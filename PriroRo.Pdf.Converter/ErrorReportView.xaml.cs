/*
 * Dialog that can open an error report file or send its text to the registration service. The path
 * given at construction is used by both buttons, and a successful send closes the dialog with a
 * true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using PriroRo.Pdf.Converter.Registration;

namespace PriroRo.Pdf.Converter
{
    public partial class ErrorReportView : Window
    {
        string reportFileName = null;
        public ErrorReportView(string reportPath)
        {
            InitializeComponent();
            this.reportFileName = reportPath;
        }

        private void SendErrorReport_Click(object sender, RoutedEventArgs e)
        {
            RegistrationServiceClient client = new RegistrationServiceClient();
            try
            {
                string fileContents = System.IO.File.ReadAllText(this.reportFileName);
                client.ReportError(fileContents);
                client.Close();
            }
            catch
            {
                // A failed read or send aborts the channel instead of leaving it open.
                client.Abort();
                // Rethrowing after the abort leaves DialogResult unset, so the dialog stays open
                // and the exception reaches the caller.
                throw;
            }
            // This is reached only when the send succeeds, and setting DialogResult closes a
            // dialog shown with ShowDialog.
            this.DialogResult = true;
        }

        private void ShowErrorReport_Click(object sender, RoutedEventArgs e)
        {
            using Process process = new Process();
            process.StartInfo = new ProcessStartInfo(this.reportFileName);
            process.Start();
        }
    }
}
