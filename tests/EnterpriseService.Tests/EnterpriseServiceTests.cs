using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.ServiceLibrary;
using Xunit;

namespace EnterpriseService.Tests
{
    /// <summary>
    /// The enterprise service in a ServiceHost on loopback with the endpoint its hosts add, called
    /// through a client channel of its contract. The store is a temporary folder; SQL Server is
    /// not here, so no database connection string is set.
    /// </summary>
    public class EnterpriseServiceTests : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost host;
        private readonly ChannelFactory<IeDocService> factory;
        private readonly IeDocService service;

        public EnterpriseServiceTests()
        {
            Directory.CreateDirectory(store);
            ServiceSettings.LocalPath = store;

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/DocumentService";
            listener.Stop();

            host = new ServiceHost(typeof(priroRoService), new Uri(address));
            host.AddServiceEndpoint(typeof(IeDocService), Binding(), "");
            host.Open();
            factory = new ChannelFactory<IeDocService>(Binding(), address);
            service = factory.CreateChannel();
        }

        private static NetTcpBinding Binding()
        {
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
        }

        public void Dispose()
        {
            factory.Abort();
            host.Abort();
            Directory.Delete(store, true);
        }

        private static string Checksum(byte[] content)
        {
            using (var sha1 = new SHA1Managed())
                return Base32.ToBase32String(sha1.ComputeHash(content));
        }

        private void Upload(string fileName, byte[] content, string checksum)
        {
            var clientId = Guid.NewGuid().ToString();
            for (int offset = 0; offset < content.Length; offset += 1000)
            {
                var length = Math.Min(1000, content.Length - offset);
                service.FileUpload(new FileData { Filename = fileName, ClientId = clientId, Buffer = content.Skip(offset).Take(length).ToArray(), Length = length });
            }
            service.FileUploadDone(new FileUploadDone { Filename = fileName, ClientId = clientId, Checksum = checksum });
        }

        [Fact]
        public void FileUploadedInChunksIsStoredWithItsChecksumAndReadBack()
        {
            var content = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            var folder = Guid.NewGuid().ToString("N");
            Upload(folder + "/scan.pdf", content, Checksum(content));

            Assert.True(service.FileExists(folder + "/scan.pdf"));
            Assert.Equal(2500, service.GetFileSize(folder + "/scan.pdf"));
            Assert.Equal(Checksum(content), service.GetFileCrc(folder + "/scan.pdf"));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(store, folder, "scan.pdf")));

            // Every chunk read looks the document up in the database first (the first one also
            // writes an "Open" audit entry), and SQL Server is not here.
            Assert.Throws<FaultException>(() => service.GetFileChunk(folder + "/scan.pdf", 1000, 1000));
        }

        [Fact]
        public void WrongChecksumIsRefusedAndNothingIsStored()
        {
            var content = new byte[] { 1, 2, 3 };
            Assert.Throws<FaultException>(() => Upload("notes.txt", content, Checksum(new byte[] { 1, 2 })));
            Assert.False(service.FileExists("notes.txt"));
            Assert.Empty(Base32.FromBase32String(Base32.ToBase32String(new byte[0])));
        }

        [Fact]
        public void RootedEmptyOrOutsidePathsAreRefused()
        {
            File.WriteAllText(Path.Combine(store, "a.txt"), "a");
            Assert.Throws<FaultException>(() => service.FileExists(Path.Combine(store, "a.txt")));
            Assert.Throws<FaultException>(() => service.GetFileSize(" "));
            File.WriteAllText(store + ".outside", "b");
            Assert.Throws<FaultException>(() => service.GetFileCrc("../" + Path.GetFileName(store) + ".outside"));
            File.Delete(store + ".outside");
            Assert.Throws<FaultException>(() => service.GetFileSize("missing.txt"));
            Assert.True(service.FileExists("a.txt"));
        }
    }
}
