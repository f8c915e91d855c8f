using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using Xunit;
using Cloud = PriroRo.Organizer.CloudDataAccess;
using Enterprise = PriroRo.Organizer.EnterpriseDataAccess;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccess.Tests
{
    /// <summary>
    /// The replacement cloud and enterprise service on a free local port, with the cloud client's
    /// address setting pointed at it.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const int Permissions = 1 | 8 | 16;
        public readonly string Address;
        private readonly Process service;

        public ServiceFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var accounts = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(accounts, "[{\"UserName\":\"cloud\",\"Password\":\"cloud-pw\",\"Permissions\":" + Permissions + ",\"QuotaBytes\":100000}," +
                                         "{\"UserName\":\"enterprise\",\"Password\":\"enterprise-pw\",\"Permissions\":" + Permissions + ",\"QuotaBytes\":100000}]");
            service = Process.Start(new ProcessStartInfo("dotnet", $"DocumentApiService.dll --urls {Address} --Accounts \"{accounts}\"")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                UseShellExecute = false
            });
            using (var client = new HttpClient())
            {
                for (int i = 0; i < 100; i++)
                {
                    try { client.GetAsync(Address + "/account/verify").Wait(); break; }
                    catch (AggregateException) { Thread.Sleep(200); }
                }
            }
            Environment.SetEnvironmentVariable("PRIRORO_CLOUD_ADDRESS", Address + "/api/v1/");
            Cloud.ServiceReference.UserName = "cloud";
            Enterprise.ServiceReference.Address = Address;
            Assert.True(Enterprise.ServiceReference.CreateClient());
        }

        public void Dispose()
        {
            service.Kill();
        }
    }

    /// <summary>
    /// One client's implementations of the data-access interfaces.
    /// </summary>
    public class Client
    {
        public string Name;
        public ILabelGroups LabelGroups;
        public ILabels Labels;
        public IDocuments Documents;
        public IFiles Files;
        public IDocumentVersions DocumentVersions;
        public IAuditLogs AuditLogs;
        public IUsers Users;
        public Action SignIn;

        public override string ToString() { return Name; }

        public static IEnumerable<object[]> Both()
        {
            yield return new object[] { new Client
            {
                Name = "cloud", LabelGroups = new Cloud.LabelGroups(), Labels = new Cloud.Labels(), Documents = new Cloud.Documents(),
                Files = new Cloud.Files(), DocumentVersions = new Cloud.DocumentVersions(), AuditLogs = new Cloud.AuditLogs(), Users = new Cloud.Users(),
                SignIn = () => { Cloud.ServiceReference.UserName = "cloud"; Cloud.ServiceReference.Password = "cloud-pw"; Assert.True(Cloud.ServiceReference.Login(out _)); }
            } };
            yield return new object[] { new Client
            {
                Name = "enterprise", LabelGroups = new Enterprise.LabelGroups(), Labels = new Enterprise.Labels(), Documents = new Enterprise.Documents(),
                Files = new Enterprise.Files(), DocumentVersions = new Enterprise.DocumentVersions(), AuditLogs = new Enterprise.AuditLogs(), Users = new Enterprise.Users(),
                SignIn = () => { Enterprise.ServiceReference.UserName = "enterprise"; Enterprise.ServiceReference.Password = "enterprise-pw"; Assert.True(Enterprise.ServiceReference.Login(out _)); }
            } };
        }
    }

    public class DataAccessTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public DataAccessTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void SignInChecksThePasswordAndGivesThePermissions()
        {
            Cloud.ServiceReference.Password = "wrong";
            Assert.False(Cloud.ServiceReference.Login(out var errors));
            Assert.Contains("incorrect", errors);
            Enterprise.ServiceReference.UserName = "enterprise";
            Enterprise.ServiceReference.Password = "wrong";
            Assert.False(Enterprise.ServiceReference.Login(out errors));
            Assert.Contains("incorrect", errors);

            foreach (var client in Client.Both().Select(c => (Client)c[0]))
            {
                client.SignIn();
                Assert.Equal((Permissions)ServiceFixture.Permissions, client.Users.GetPermissions(null, null));
            }
        }

        [Fact]
        public void EnterpriseChecksItsVersionAndLogsOff()
        {
            Enterprise.ServiceReference.UserName = "enterprise";
            Enterprise.ServiceReference.Password = "enterprise-pw";
            Assert.True(Enterprise.ServiceReference.Login(out _));
            // The heartbeat must not keep the program alive after its window closes.
            var heartBeat = (Thread)typeof(Enterprise.ServiceReference).GetField("heartBeatThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.True(heartBeat.IsBackground);
            Assert.True(Enterprise.ServiceReference.CheckVersion());
            Enterprise.ServiceReference.LogOff();
            Assert.Equal(HttpStatusCode.Unauthorized, Enterprise.ServiceReference.Client.GetAsync("account/heartbeat").Result.StatusCode);
        }

        [Theory]
        [MemberData(nameof(Client.Both), MemberType = typeof(Client))]
        public void LabelGroupsAndLabelsAreKeptAndTheirEventsPublished(Client client)
        {
            client.SignIn();
            var published = new List<string>();
            Events.EventAggregator.GetEvent<LabelGroupAddedEvent>().Subscribe(g => published.Add("group " + g.Name));
            Events.EventAggregator.GetEvent<LabelAddedEvent>().Subscribe(l => published.Add("label " + l.Keyword));
            Events.EventAggregator.GetEvent<LabelDeletedEvent>().Subscribe(l => published.Add("deleted " + l.Keyword));

            var group = new LabelGroup { ID = Guid.NewGuid(), Name = client.Name + " group" };
            client.LabelGroups.Insert(group);
            group.Name = client.Name + " renamed";
            client.LabelGroups.Update(group);
            Assert.Equal(client.Name + " renamed", client.LabelGroups.Get(group.ID).Name);
            Assert.Contains(client.LabelGroups.GetAll(), g => g.ID == group.ID);

            var label = new Label { ID = Guid.NewGuid(), Keyword = client.Name + " label", Color = "#FF123456", LabelGroupID = group.ID };
            client.Labels.Insert(label);
            label.Color = "#FF654321";
            client.Labels.Update(label);
            Assert.Equal("#FF654321", client.Labels.Get(label.ID).Color);
            Assert.Equal(client.Name + " renamed", client.Labels.GetAll().Single(l => l.ID == label.ID).LabelGroup.Name);
            client.Labels.Delete(label);
            Assert.Null(client.Labels.Get(label.ID));
            client.LabelGroups.Delete(group);
            Assert.Null(client.LabelGroups.Get(group.ID));

            Assert.Equal(new[] { "group " + client.Name + " group", "label " + client.Name + " label", "deleted " + client.Name + " label" },
                published.Where(p => p.Contains(client.Name)));
        }

        [Theory]
        [MemberData(nameof(Client.Both), MemberType = typeof(Client))]
        public void DocumentsAreKeptLabelledFilteredAndDeleted(Client client)
        {
            client.SignIn();
            var deleted = new List<Document>();
            Events.EventAggregator.GetEvent<DocumentDeletedEvent>().Subscribe(deleted.Add);
            var group = new LabelGroup { ID = Guid.NewGuid(), Name = "Kinds" };
            client.LabelGroups.Insert(group);
            var bill = new Label { ID = Guid.NewGuid(), Keyword = "Bill", Color = "#FF000000", LabelGroupID = group.ID };
            client.Labels.Insert(bill);

            var document = new Document { ID = Guid.NewGuid(), FileName = "water.pdf", Name = "Water", PriroRoID = "WATER0000001", DateImported = new DateTime(2033, 1, 5), DateLastUpdated = new DateTime(2033, 1, 5) };
            client.Documents.Insert(document);
            var other = new Document { ID = Guid.NewGuid(), FileName = "photo.jpg", Name = "Photo", PriroRoID = "PHOTO0000001", DateImported = new DateTime(2033, 2, 5), DateLastUpdated = new DateTime(2033, 2, 5) };
            client.Documents.Insert(other);
            document.Comments = "quarterly";
            client.Documents.Update(document);
            client.Documents.AddLabel(document.ID, bill.ID);
            Assert.Equal("quarterly", client.Documents.Get(document.ID).Comments);
            Assert.Equal(new[] { "Bill" }, client.Documents.Get(document.ID).Labels.Select(l => l.Keyword));

            var labelled = client.Documents.SortAndFilter("", "Ascending", new HashSet<Guid>(), new HashSet<Guid> { bill.ID }, false, null, 1, 10, null, null, null);
            Assert.Equal(new[] { document.ID }, labelled.FilteredDocuments.Select(d => d.ID));
            Assert.Equal(1, labelled.WeightedLabels.Single().Count);
            var pictures = client.Documents.SortAndFilter("", "NameAZ", new HashSet<Guid>(), new HashSet<Guid>(), true, "PICTURE", 1, 10, "CREATED", new DateTime(2033, 2, 1), null);
            Assert.Equal(new[] { other.ID }, pictures.FilteredDocuments.Select(d => d.ID));

            client.Documents.Delete(document);
            Assert.Null(client.Documents.Get(document.ID));
            Assert.Contains(deleted, d => d.ID == document.ID);
        }

        [Theory]
        [MemberData(nameof(Client.Both), MemberType = typeof(Client))]
        public void FilesTravelInChunksWithVersionsAuditAndTheirErrors(Client client)
        {
            client.SignIn();
            var id = Guid.NewGuid();
            var fileName = id.ToString("N") + ".txt";
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("some file content ", 40)));
            Upload(client.Files, fileName, content, id);
            client.Documents.Insert(new Document { ID = id, FileName = fileName, Name = "Text", PriroRoID = "TEXT00000001", DateImported = DateTime.Now, DateLastUpdated = DateTime.Now });

            Assert.True(client.Files.FileExists(fileName));
            Assert.Equal(content.Length, client.Files.GetFileSize(fileName));
            Assert.Equal(Convert.ToBase64String(MD5.HashData(content)), client.Files.GetFileCrc(fileName));
            var downloaded = new MemoryStream();
            for (long offset = 0; offset < content.Length; offset += 256)
                downloaded.Write(client.Files.GetFileChunk(fileName, offset, 256));
            Assert.Equal(content, downloaded.ToArray());

            Upload(client.Files, fileName, Encoding.UTF8.GetBytes("second"), id);
            Assert.True(client.DocumentVersions.IsEnabled());
            Assert.Equal(new[] { 1, 2 }, client.DocumentVersions.Get(id).Select(v => v.Version).OrderBy(v => v));
            client.DocumentVersions.MakeCurrent(id, 1);
            Assert.Equal(content, client.Files.GetFileChunk(fileName, 0, content.Length));

            Assert.True(client.AuditLogs.IsEnabled());
            Assert.Equal(new[] { "Open", "Open", "Add" }, client.AuditLogs.Get(id).Select(a => a.Action));

            var failure = Record.Exception(() => Upload(client.Files, "bad.txt", content, id, "not the checksum"));
            var quota = Record.Exception(() => Upload(client.Files, "big.bin", new byte[200000], id));
            if (client.Name == "cloud")
            {
                Assert.IsType<InvalidChecksumException>(failure);
                Assert.IsType<AccountQuotaExceededException>(quota);
            }
            else
            {
                Assert.IsType<HttpRequestException>(failure);
                Assert.IsType<HttpRequestException>(quota);
            }
        }

        private static void Upload(IFiles files, string fileName, byte[] content, Guid documentId, string checksum = null)
        {
            var clientId = Guid.NewGuid().ToString();
            for (int offset = 0; offset < content.Length; offset += 300)
            {
                var length = Math.Min(300, content.Length - offset);
                files.FileUpload(new FileData { Filename = fileName, ClientId = clientId, Length = length, Buffer = content.Skip(offset).Take(length).ToArray() });
            }
            files.FileUploadDone(new FileUploadDone { Filename = fileName, ClientId = clientId, DocumentId = documentId, Checksum = checksum ?? Convert.ToBase64String(MD5.HashData(content)) });
        }
    }
}
