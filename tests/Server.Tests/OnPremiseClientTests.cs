using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.OnPremiseDataAccess;
using priroRo.Organizer.OP.Common;
using Xunit;
using DocumentVersions = PriroRo.Organizer.OnPremiseDataAccess.DocumentVersions;

namespace Server.Tests
{
    /// <summary>
    /// The desktop client's on-premise data access (007) against the real server.
    /// </summary>
    [Collection("Server")]
    public class OnPremiseClientTests
    {
        private readonly priroRoOrganizerConfiguration configuration = priroRoOrganizerConfiguration.Instance;

        public OnPremiseClientTests(ServerFixture server)
        {
            configuration.InstallationMode = InstallationMode.SingleComputer;
            ServiceReference.Address = server.Address.ToString();
            Assert.True(ServiceReference.Login());
        }

        [Fact]
        public void SignInGivesTheUsersPermissionsAndAWrongPasswordNoToken()
        {
            Assert.True(ServiceReference.VerifyConnectionToServer());
            var cached = new UsersWithCache();
            Assert.Equal((Permissions)255, cached.GetPermissions("DEFAULT", "DEFAULT"));

            configuration.InstallationMode = InstallationMode.MultiComputerClientServer;
            using (var db = new priroRo.Organizer.OP.SQLiteDAL.priroRoOrganizerContext())
            {
                db.Users.Add(new priroRo.Organizer.OP.SQLiteDAL.User { Username = "reader", Password = "reader-pw", Permissions = priroRo.Organizer.OP.SQLiteDAL.Permission.Document_Export });
                db.SaveChanges();
            }
            ServiceReference.UserName = "reader";
            ServiceReference.Password = "wrong";
            Assert.False(ServiceReference.Login());
            ServiceReference.Password = "reader-pw";
            Assert.True(ServiceReference.Login());
            Assert.Equal(Permissions.Document_Export, cached.GetPermissions("reader", "reader-pw"));

            using (var db = new priroRo.Organizer.OP.SQLiteDAL.priroRoOrganizerContext())
            {
                db.Users.Remove(db.Users.Single(u => u.Username == "reader"));
                db.SaveChanges();
            }
            Assert.Null(new Users().GetPermissions("reader", "reader-pw"));
        }

        [Fact]
        public void LabelGroupsAndLabelsAreKeptAndTheirEventsPublished()
        {
            var published = new List<string>();
            Events.EventAggregator.GetEvent<LabelGroupAddedEvent>().Subscribe(g => published.Add("group added " + g.Name));
            Events.EventAggregator.GetEvent<LabelUpdatedEvent>().Subscribe(l => published.Add("label updated " + l.Keyword));
            Events.EventAggregator.GetEvent<LabelDeletedEvent>().Subscribe(l => published.Add("label deleted " + l.Keyword));

            var groups = new LabelGroups();
            var group = new LabelGroup { ID = Guid.NewGuid(), Name = "Client group" };
            groups.Insert(group);
            group.Name = "Renamed group";
            groups.Update(group);
            Assert.Equal("Renamed group", groups.Get(group.ID).Name);
            Assert.Contains(groups.GetAll(), g => g.ID == group.ID);

            var labels = new Labels();
            var label = new Label { ID = Guid.NewGuid(), Keyword = "Client label", Color = "#FF112233", LabelGroupID = group.ID, LabelGroup = group };
            labels.Insert(label);
            label.Keyword = "Renamed label";
            labels.Update(label);
            Assert.Equal("Renamed label", labels.Get(label.ID).Keyword);
            Assert.Equal(group.ID, labels.GetAll().Single(l => l.ID == label.ID).LabelGroupID);
            labels.Delete(label);
            Assert.Null(labels.Get(label.ID));
            groups.Delete(group);
            Assert.Null(groups.Get(group.ID));

            Assert.Equal(new[] { "group added Client group", "label updated Renamed label", "label deleted Renamed label" }, published.Where(p => p.Contains("Client group") || p.Contains("Renamed label")));
        }

        [Fact]
        public void DocumentsAreKeptFilteredAndDeletedWithTheirEvents()
        {
            var added = new List<Guid>();
            Events.EventAggregator.GetEvent<DocumentAddedEvent>().Subscribe(added.Add);
            var group = new LabelGroup { ID = Guid.NewGuid(), Name = "Filing" };
            new LabelGroups().Insert(group);
            var paid = new Label { ID = Guid.NewGuid(), Keyword = "Paid", Color = "#FF00AA00", LabelGroupID = group.ID };
            var late = new Label { ID = Guid.NewGuid(), Keyword = "Late", Color = "#FFAA0000", LabelGroupID = group.ID };
            new Labels().Insert(paid);
            new Labels().Insert(late);

            var documents = new Documents();
            var document = new Document
            {
                ID = Guid.NewGuid(),
                FileName = Guid.NewGuid().ToString("N") + ".pdf",
                Name = "Electricity bill",
                PriroRoID = "ABCDEF012345",
                DateImported = new DateTime(2032, 3, 4),
                DateLastUpdated = new DateTime(2032, 3, 4)
            };
            document.Labels.Add(paid);
            documents.Insert(document);
            Assert.Contains(document.ID, added);

            document.Comments = "paid in full";
            documents.Update(document);
            documents.AddLabel(document.ID, late.ID);
            var read = documents.Get(document.ID);
            Assert.Equal("paid in full", read.Comments);
            Assert.Equal(new[] { "Late", "Paid" }, read.Labels.Select(l => l.Keyword).OrderBy(k => k));

            var page = documents.SortAndFilter("", "NameAZ", new HashSet<Guid>(), new HashSet<Guid> { late.ID }, false, "PDF", 1, 10, "CREATED", new DateTime(2032, 3, 1), new DateTime(2032, 3, 31));
            Assert.Equal(new[] { document.ID }, page.FilteredDocuments.Select(d => d.ID));
            Assert.Equal(1, page.FilteredNumberOfDocuments);

            documents.Delete(document);
            Assert.Null(documents.Get(document.ID));
        }

        [Fact]
        public void FilesTravelInChunksAndKeepTheirVersionsAndAuditTrail()
        {
            var files = new Files();
            var id = Guid.NewGuid();
            var fileName = "folder/" + id.ToString("N") + ".txt";
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("chunked file content ", 50)));
            Upload(files, fileName, content, id);
            new Documents().Insert(new Document { ID = id, FileName = fileName, Name = "Chunked", PriroRoID = "CHUNKED00001", DateImported = DateTime.Now, DateLastUpdated = DateTime.Now });

            Assert.True(files.FileExists(fileName));
            Assert.Equal(content.Length, files.GetFileSize(fileName));
            Assert.Equal(Convert.ToBase64String(MD5.HashData(content)), files.GetFileCrc(fileName));
            var downloaded = new MemoryStream();
            for (long offset = 0; offset < content.Length; offset += 300)
                downloaded.Write(files.GetFileChunk(fileName, offset, (int)Math.Min(300, content.Length - offset)));
            Assert.Equal(content, downloaded.ToArray());

            Upload(files, fileName, Encoding.UTF8.GetBytes("second version"), id);
            var versions = new DocumentVersions();
            Assert.True(versions.IsEnabled());
            Assert.Equal(new[] { 1, 2 }, versions.Get(id).Select(v => v.Version).OrderBy(v => v));
            versions.MakeCurrent(id, 1);
            Assert.Equal(content, files.GetFileChunk(fileName, 0, content.Length));
            Assert.Equal(3, versions.Get(id).Count);

            var auditLogs = new AuditLogs();
            Assert.True(auditLogs.IsEnabled());
            Assert.Equal(new[] { "Open", "Open", "Add" }, auditLogs.Get(id).Select(a => a.Action));
        }

        private static void Upload(Files files, string fileName, byte[] content, Guid documentId)
        {
            var clientId = Guid.NewGuid().ToString();
            for (int offset = 0; offset < content.Length; offset += 400)
            {
                var length = Math.Min(400, content.Length - offset);
                files.FileUpload(new FileData { Filename = fileName, ClientId = clientId, Length = length, Buffer = content.Skip(offset).Take(length).ToArray() });
            }
            files.FileUploadDone(new FileUploadDone { Filename = fileName, ClientId = clientId, DocumentId = documentId, Checksum = Convert.ToBase64String(MD5.HashData(content)) });
        }
    }
}
