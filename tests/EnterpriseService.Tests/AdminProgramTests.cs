using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using PriroRo.Organizer.Server;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Properties;
using PriroRo.Organizer.ServiceLibrary;
using Xunit;

namespace EnterpriseService.Tests
{
    /// <summary>
    /// What of the admin program (022) runs without WPF: the service host it opens, the settings
    /// its main view model saves, and its licence check.
    /// </summary>
    [Collection("backup settings")]
    public class AdminProgramTests
    {
        [Fact]
        public void HostTheProgramOpensAnswersAClient()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            ServiceSettings.LocalPath = System.IO.Path.GetTempPath();

            var host = ApplicationHelper.CreateDocumentServiceHost("127.0.0.1", port);
            host.Open();
            try
            {
                var endpoint = host.Description.Endpoints[0];
                var factory = new ChannelFactory<IeDocService>(endpoint.Binding, endpoint.Address);
                Assert.False(factory.CreateChannel().FileExists(Guid.NewGuid().ToString("N") + ".pdf"));
                factory.Abort();
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public void SettingsAreSavedAndTheLicenceRefusesTheStart()
        {
            var viewModel = new MainViewModel();
            viewModel.PortNumber = "8123";
            viewModel.SelectedIPAddress = "127.0.0.1";
            var reread = new Settings();
            Assert.Equal("8123", reread.Port);
            Assert.Equal("127.0.0.1", reread.IPAddress);

            Assert.Equal(LicenseValidity.Invalid, ApplicationLicense.IsValidLicenseAvailable());
            // Address, port and folder are set and the host is stopped: only the licence refuses.
            Settings.Default.LocalPath = System.IO.Path.GetTempPath();
            Assert.False(viewModel.StartServiceCommand.CanExecute(null));
        }
    }
}
