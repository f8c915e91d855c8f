using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using priroRo.Organizer.OP.Backup;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backup.Tests
{
    /// <summary>
    /// Blob storage (azurite) and the replacement off-site backup service, each on a free local
    /// port, with the settings pointed at them and kept in a temporary folder.
    /// </summary>
    public class OffSiteFixture : IDisposable
    {
        public const string User = "owner@example.com", Password = "right-password", SmallUser = "small@example.com";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));
        private readonly Process azurite, service;

        public OffSiteFixture()
        {
            Directory.CreateDirectory(Folder);
            var configuration = priroRoOrganizerConfiguration.Instance;
            configuration.ApplicationDataDirectoryPath = Folder;
            configuration.Initialize();

            int blobPort = FreePort(), servicePort = FreePort();
            azurite = Start("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {blobPort} --inMemoryPersistence --skipApiVersionCheck --silent");
            var accounts = Path.Combine(Folder, "accounts.json");
            File.WriteAllText(accounts, $"[{{\"Email\":\"{User}\",\"Password\":\"{Password}\",\"Limit\":10000000}},{{\"Email\":\"{SmallUser}\",\"Password\":\"{Password}\",\"Limit\":10}}]");
            var storage = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;" +
                          $"BlobEndpoint=http://127.0.0.1:{blobPort}/devstoreaccount1;";
            service = Start("dotnet", $"OffSiteBackupService.dll --urls http://127.0.0.1:{servicePort} --Accounts \"{accounts}\" --Storage \"{storage}\"");

            configuration.OffSiteBackupServiceUrl = $"http://127.0.0.1:{servicePort}";
            configuration.OffSiteBackupStorageUrl = $"http://127.0.0.1:{blobPort}/devstoreaccount1";
            WaitFor($"http://127.0.0.1:{blobPort}/devstoreaccount1?comp=list");
            WaitFor($"http://127.0.0.1:{servicePort}/api/backups");
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process Start(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false });
        }

        private static void WaitFor(string url)
        {
            using (var client = new HttpClient())
            {
                for (int i = 0; i < 100; i++)
                {
                    try { client.GetAsync(url).Wait(); return; }
                    catch (AggregateException) { Thread.Sleep(200); }
                }
            }
            throw new TimeoutException(url);
        }

        public void Dispose()
        {
            service.Kill();
            azurite.Kill(true);
        }
    }

    public class BackupTests : IClassFixture<OffSiteFixture>
    {
        private readonly OffSiteFixture fixture;
        private readonly priroRoOrganizerConfiguration configuration = priroRoOrganizerConfiguration.Instance;
        private readonly string taxesLabelId = Guid.NewGuid().ToString(), reportId = Guid.NewGuid().ToString(), scanId = Guid.NewGuid().ToString();

        public BackupTests(OffSiteFixture fixture)
        {
            this.fixture = fixture;
            configuration.BackupMode = BackupMode.NotConfigured;
            configuration.LastBackupCreated = null;
            configuration.LastBackupError = string.Empty;
            configuration.Write();
        }

        /// <summary>
        /// Points the settings at a new, empty store.
        /// </summary>
        private void NewStore()
        {
            var store = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N"));
            configuration.DocumentDirectoryPath = Directory.CreateDirectory(Path.Combine(store, "Documents")).FullName;
            configuration.DatabaseFilePath = Path.Combine(store, "priroRoOrganizer.db");
            using (var db = new priroRoOrganizerContext())
            {
                db.Database.Migrate();
            }
        }

        /// <summary>
        /// A store with a labelled text document in two versions with a thumbnail, a picture, and a
        /// user who may see the label.
        /// </summary>
        private void FillStore()
        {
            NewStore();
            var documents = configuration.DocumentDirectoryPath;
            File.WriteAllText(Path.Combine(documents, "report_1.txt"), "first draft");
            File.WriteAllText(Path.Combine(documents, "report.txt"), "final report");
            File.WriteAllBytes(Path.Combine(documents, "scan.png"), new byte[] { 1, 0, 2, 0, 3 });

            var group = new LabelGroup { LabelGroupId = Guid.NewGuid().ToString(), Name = "Finance" };
            var taxes = new Label { LabelId = taxesLabelId, Keyword = "Taxes", Color = "#FF0000", LabelGroup = group };
            var report = NewDocument(reportId, "report.txt", "Report");
            report.Thumbnail = new byte[] { 9, 8, 7 };
            report.DocumentLabels.Add(new DocumentLabels { Document = report, Label = taxes });
            report.DocumentVersions.Add(NewVersion(1, "report_1.txt"));
            report.DocumentVersions.Add(NewVersion(2, "report.txt"));
            var scan = NewDocument(scanId, "scan.png", "Scan");
            scan.DocumentVersions.Add(NewVersion(1, "scan.png"));
            var user = new User { Username = "clerk", Password = "pw", Permissions = Permission.Document_Add };
            user.UserLabels.Add(new UserLabels { User = user, Label = taxes });

            using (var db = new priroRoOrganizerContext())
            {
                db.Documents.AddRange(report, scan);
                db.Users.Add(user);
                db.SaveChanges();
            }
        }

        private static Document NewDocument(string id, string fileName, string name)
        {
            return new Document { DocumentId = id, FileName = fileName, Name = name, Comments = name + " comments", PriroRoID = name.ToUpperInvariant(), DateImported = new DateTime(2020, 1, 2), DateLastUpdated = new DateTime(2020, 2, 3) };
        }

        private static DocumentVersion NewVersion(int version, string fileName)
        {
            return new DocumentVersion { Version = version, FileName = fileName, CreatedBy = "clerk", CreatedOn = new DateTime(2020, 1, version) };
        }

        private string FileOf(string fileName)
        {
            return Path.Combine(configuration.DocumentDirectoryPath, fileName);
        }

        /// <summary>
        /// The restored store holds the same documents, labels, user and files.
        /// </summary>
        private void AssertRestored()
        {
            using (var db = new priroRoOrganizerContext())
            {
                var report = db.Documents.AsDocumentAggregate().Include(d => d.DocumentVersions).Single(d => d.DocumentId == reportId);
                Assert.Equal("Report comments", report.Comments);
                Assert.Equal(new[] { "Taxes" }, report.Labels.Select(l => l.Keyword));
                Assert.Equal("Finance", report.Labels.Single().LabelGroup.Name);
                Assert.Equal("final report", File.ReadAllText(FileOf(report.FileName)));
                Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(FileOf(report.ThumbnailFileName)));
                var versions = report.DocumentVersions.OrderBy(v => v.Version).ToList();
                Assert.Equal("first draft", File.ReadAllText(FileOf(versions[0].FileName)));
                Assert.Equal(report.FileName, versions[1].FileName);

                var scan = db.Documents.Single(d => d.DocumentId == scanId);
                Assert.Equal(new byte[] { 1, 0, 2, 0, 3 }, File.ReadAllBytes(FileOf(scan.FileName)));
                Assert.False(File.Exists(FileOf(scan.ThumbnailFileName)));

                var user = db.Users.Include(u => u.UserLabels).Single();
                Assert.Equal(Permission.Document_Add, user.Permissions);
                Assert.Equal(taxesLabelId, user.UserLabels.Single().LabelId);
            }
        }

        [Fact]
        public void LocalBackupRestoresIntoAnEmptyStore()
        {
            FillStore();
            var backupFolder = Directory.CreateDirectory(Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N"))).FullName;
            new priroRoOrganizerBackup(new LocalBackupStorageProvider(backupFolder)).Start(progress => { });

            var backupFile = Directory.GetFiles(backupFolder, "*.eobx").Single();
            var dataSet = new BackupDataSet();
            dataSet.ReadXml(backupFile);
            Assert.Equal(configuration.LastBackupCreated, dataSet.BackupInformation.First().DateAndTime);

            NewStore();
            File.WriteAllText(FileOf("left-over.txt"), "from before");
            new priroRoOrganizerRestore(new LocalRestoreStorageProvider(backupFile)).Start(progress => { });
            AssertRestored();
            Assert.False(File.Exists(FileOf("left-over.txt")));
        }

        [Fact]
        public void OffSiteBackupRunsOnlyInAutomaticModeAndRestoresFromTheService()
        {
            FillStore();
            configuration.BackupMode = BackupMode.Manual;
            configuration.BackupUserName = OffSiteFixture.User;
            configuration.BackupPassword = OffSiteFixture.Password;
            configuration.Write();
            OffSiteBackup.Start();
            Assert.Null(configuration.LastBackupCreated);
            Assert.Empty(OffSiteBackupService.GetAvailableBackups(OffSiteFixture.User, OffSiteFixture.Password));

            configuration.BackupMode = BackupMode.AutomaticOffSite;
            configuration.Write();
            OffSiteBackup.Start();
            Assert.NotNull(configuration.LastBackupCreated);
            Assert.Equal(string.Empty, configuration.LastBackupError);

            var backup = OffSiteBackupService.GetAvailableBackups(OffSiteFixture.User, OffSiteFixture.Password).Single();
            Assert.StartsWith("priroRoOrganizerBackup_", backup.Name);
            NewStore();
            new priroRoOrganizerRestore(new OffSiteRestoreStorageProvider(OffSiteFixture.User, OffSiteFixture.Password, backup.Name)).Start(progress => { });
            AssertRestored();
        }

        [Fact]
        public void OffSiteAccountIsCheckedAndItsLimitStopsTheBackup()
        {
            Assert.ThrowsAny<Exception>(() => OffSiteBackupService.EnableOffSiteBackup(OffSiteFixture.User, "wrong-password"));
            OffSiteBackupService.EnableOffSiteBackup(OffSiteFixture.User, OffSiteFixture.Password);

            FillStore();
            configuration.BackupMode = BackupMode.AutomaticOffSite;
            configuration.BackupUserName = OffSiteFixture.SmallUser;
            configuration.BackupPassword = OffSiteFixture.Password;
            configuration.Write();
            Assert.ThrowsAny<Exception>(() => OffSiteBackup.Start());
            Assert.Contains("storage capacity", configuration.LastBackupError);
            Assert.Null(configuration.LastBackupCreated);
        }
    }
}
