using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnPremiseData.Tests
{
    public class SettingsAndDatabaseTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "op-data-" + Guid.NewGuid().ToString("N"));

        public SettingsAndDatabaseTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsAreWrittenWithSecretsEncryptedAndReadBackPlain()
        {
            var settings = new priroRoOrganizerConfiguration { ApplicationDataDirectoryPath = folder };
            settings.BackupMode = BackupMode.AutomaticOffSite;
            settings.BackupUserName = "backup-user";
            settings.BackupPassword = "s3cret-password";
            settings.Account = "account-data";
            settings.LastBackupCreated = new DateTime(2020, 5, 6, 7, 8, 9);
            settings.Write();

            var file = File.ReadAllText(Path.Combine(folder, "Settings.xml"));
            Assert.Contains("backup-user", file);
            Assert.DoesNotContain("s3cret-password", file);
            Assert.DoesNotContain("account-data", file);

            var read = new priroRoOrganizerConfiguration { ApplicationDataDirectoryPath = folder };
            read.Initialize();
            Assert.Equal(BackupMode.AutomaticOffSite, read.BackupMode);
            Assert.Equal("backup-user", read.BackupUserName);
            Assert.Equal("s3cret-password", read.BackupPassword);
            Assert.Equal("account-data", read.Account);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), read.LastBackupCreated);
        }

        [Fact]
        public void MigratedDatabaseKeepsADocumentWithItsLabelsAndThumbnail()
        {
            var configuration = priroRoOrganizerConfiguration.Instance;
            configuration.DatabaseFilePath = Path.Combine(folder, "priroRoOrganizer.db");
            configuration.DocumentDirectoryPath = Path.Combine(folder, "Documents");

            var group = new LabelGroup { ID = Guid.NewGuid(), Name = "Finance" };
            var taxes = new Label { ID = Guid.NewGuid(), Keyword = "Taxes", Color = "#FF0000", LabelGroup = group };
            var receipts = new Label { ID = Guid.NewGuid(), Keyword = "Receipts", Color = "#00FF00", LabelGroup = group };
            var document = new Document
            {
                ID = Guid.NewGuid(),
                FileName = "scan.pdf",
                Name = "Scan",
                PriroRoID = "ABCDEF123456",
                DateImported = DateTime.Now,
                DateLastUpdated = DateTime.Now,
                Thumbnail = new byte[] { 1, 2, 3 }
            };
            document.DocumentLabels.Add(new DocumentLabels { Document = document, Label = taxes });
            document.DocumentLabels.Add(new DocumentLabels { Document = document, Label = receipts });

            using (var db = new priroRoOrganizerContext())
            {
                db.Database.Migrate();
                db.Documents.Add(document);
                db.SaveChanges();
            }

            using (var db = new priroRoOrganizerContext())
            {
                var read = db.Documents.AsDocumentAggregate().Single(d => d.DocumentId == document.DocumentId);
                Assert.Equal(new[] { "Receipts", "Taxes" }, read.Labels.Select(l => l.Keyword).OrderBy(k => k));
                Assert.All(read.Labels, l => Assert.Equal("Finance", l.LabelGroup.Name));

                read.AddDocumentThumbnail();
                Assert.Equal(new byte[] { 1, 2, 3 }, read.Thumbnail);

                File.Delete(Path.Combine(configuration.DocumentDirectoryPath, read.ThumbnailFileName));
                read.AddDocumentThumbnail();
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, read.Thumbnail.Take(4));
            }
        }
    }
}
