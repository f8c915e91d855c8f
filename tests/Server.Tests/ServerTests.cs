using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    [Collection("Server")]
    public class ServerTests
    {
        private readonly ServerFixture server;
        private readonly priroRoOrganizerConfiguration configuration = priroRoOrganizerConfiguration.Instance;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
            configuration.InstallationMode = InstallationMode.SingleComputer;
        }

        private ApiClient Administrator()
        {
            var client = new ApiClient(server);
            Assert.Equal(HttpStatusCode.OK, client.Login().StatusCode);
            return client;
        }

        private static string NewLabelGroup(ApiClient client, string name)
        {
            var id = Guid.NewGuid().ToString();
            Assert.Equal(HttpStatusCode.Accepted, client.Post("/api/v1/labelgroups/", new { LabelGroupId = id, Name = name }).StatusCode);
            return id;
        }

        private static string NewLabel(ApiClient client, string groupId, string keyword)
        {
            var id = Guid.NewGuid().ToString();
            var response = client.Post("/api/v1/labels/", new { ID = id, Keyword = keyword, Color = "#FF000000", LabelGroupID = groupId, LabelGroup = new { ID = groupId } });
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            return id;
        }

        private static object NewDocument(Guid id, string fileName, string name, DateTime imported, params string[] labelIds)
        {
            return new
            {
                ID = id,
                FileName = fileName,
                Name = name,
                Comments = "comments on " + name,
                PriroRoID = id.ToString("N").Substring(20).ToUpperInvariant(),
                DateImported = imported,
                DateLastUpdated = imported,
                Thumbnail = new byte[] { 7, 7, 7 },
                Labels = labelIds.Select(l => new { ID = l }).ToArray()
            };
        }

        private static JObject SortAndFilter(ApiClient client, object criteria)
        {
            var response = client.Post("/api/v1/documents/getsortedandfiltered", criteria);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (JObject)ApiClient.Json(response);
        }

        [Fact]
        public void LoginGivesTokensThatCarryTheUsersPermissions()
        {
            var anonymous = new ApiClient(server);
            Assert.Equal(HttpStatusCode.OK, anonymous.Get("/verify").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Get("/api/v1/labels/").StatusCode);

            Assert.Equal((int)Permission.AllPermissions, (int)ApiClient.Json(Administrator().Get("/auth/permissions")));

            configuration.InstallationMode = InstallationMode.MultiComputerClientServer;
            using (var db = new priroRoOrganizerContext())
            {
                db.Users.Add(new User { Username = "Clerk", Password = "clerk-pw", Permissions = Permission.Document_Add | Permission.Label_Add });
                db.SaveChanges();
            }
            Assert.Equal(HttpStatusCode.Unauthorized, new ApiClient(server).Login("clerk", "wrong").StatusCode);
            var clerk = new ApiClient(server);
            Assert.Equal(HttpStatusCode.OK, clerk.Login("clerk", "clerk-pw").StatusCode);
            Assert.Equal((int)(Permission.Document_Add | Permission.Label_Add), (int)ApiClient.Json(clerk.Get("/auth/permissions")));
            Assert.Equal(HttpStatusCode.Unauthorized, clerk.Delete("/api/v1/labels/" + Guid.NewGuid()).StatusCode);
        }

        [Fact]
        public void LabelGroupsAndLabelsAreCreatedReadUpdatedAndDeleted()
        {
            var client = Administrator();
            var groupId = NewLabelGroup(client, "Projects");
            Assert.Equal(HttpStatusCode.Conflict, client.Post("/api/v1/labelgroups/", new { LabelGroupId = groupId, Name = "Again" }).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, client.Put("/api/v1/labelgroups/" + groupId, new { LabelGroupId = groupId, Name = "Work" }).StatusCode);
            Assert.Equal("Work", (string)ApiClient.Json(client.Get("/api/v1/labelgroups/" + groupId))["Name"]);
            Assert.Contains(ApiClient.Json(client.Get("/api/v1/labelgroups/")), g => (string)g["LabelGroupId"] == groupId);

            var labelId = NewLabel(client, groupId, "Alpha");
            Assert.Equal(HttpStatusCode.Conflict, client.Post("/api/v1/labels/", new { LabelId = labelId, Keyword = "Alpha", Color = "#FF000000", LabelGroupId = groupId }).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, client.Put("/api/v1/labels/" + labelId, new { LabelId = labelId, Keyword = "Beta", Color = "#FF00FF00", LabelGroupId = groupId }).StatusCode);
            var label = ApiClient.Json(client.Get("/api/v1/labels/" + labelId));
            Assert.Equal("Beta", (string)label["Keyword"]);
            Assert.Equal("Work", (string)label["LabelGroup"]["Name"]);

            Assert.Equal(HttpStatusCode.NoContent, client.Delete("/api/v1/labels/" + labelId).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.Get("/api/v1/labels/" + labelId).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, client.Delete("/api/v1/labelgroups/" + groupId).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.Get("/api/v1/labelgroups/" + groupId).StatusCode);
        }

        [Fact]
        public void DocumentsAreInsertedUpdatedLabelledFilteredAndDeletedWithAnAuditTrail()
        {
            var client = Administrator();
            var groupId = NewLabelGroup(client, "Kinds");
            var invoice = NewLabel(client, groupId, "Invoice");
            var urgent = NewLabel(client, groupId, "Urgent");
            var id = Guid.NewGuid();
            Assert.Equal(HttpStatusCode.Accepted, client.Post("/api/v1/documents/", NewDocument(id, id + ".pdf", "Contract", new DateTime(2031, 5, 1), invoice)).StatusCode);

            var document = ApiClient.Json(client.Get("/api/v1/documents/" + id));
            Assert.Equal("Contract", (string)document["Name"]);
            Assert.Equal(new[] { "Invoice" }, document["Labels"].Select(l => (string)l["Keyword"]));
            Assert.Equal(new byte[] { 7, 7, 7 }, (byte[])document["Thumbnail"]);

            var update = JObject.FromObject(NewDocument(id, id + ".pdf", "Signed contract", new DateTime(2031, 5, 1), invoice));
            Assert.Equal(HttpStatusCode.OK, client.Put("/api/v1/documents/" + id, update).StatusCode);
            Assert.Equal(HttpStatusCode.OK, client.Post("/api/v1/documents/" + id + "/addlabel/" + urgent).StatusCode);
            document = ApiClient.Json(client.Get("/api/v1/documents/" + id));
            Assert.Equal("Signed contract", (string)document["Name"]);
            Assert.Equal(new[] { "Invoice", "Urgent" }, document["Labels"].Select(l => (string)l["Keyword"]).OrderBy(k => k));

            var filtered = SortAndFilter(client, new { SearchText = "", SortOrder = "Ascending", SearchLabelIDs = new[] { urgent }, PageNumber = 1, PageSize = 10, DateFilter = "CREATED", FromDate = new DateTime(2031, 4, 30) });
            Assert.Equal(new[] { id.ToString() }, filtered["FilteredDocuments"].Select(d => (string)d["DocumentId"]));
            Assert.Contains(filtered["WeightedLabels"], w => (string)w["Label"]["Keyword"] == "Invoice");

            var audit = ApiClient.Json(client.Get("/api/v1/auditlogs/" + id));
            Assert.Equal(new[] { "Update", "Update", "Add" }, audit.Select(a => (string)a["Action"]));
            Assert.All(audit, a => Assert.False((bool)a["HasDetails"]));
            Assert.True((bool)ApiClient.Json(client.Get("/api/v1/auditlogs/isenabled")));

            Assert.Equal(HttpStatusCode.OK, client.Delete("/api/v1/documents/" + id).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.Get("/api/v1/documents/" + id).StatusCode);
        }

        [Fact]
        public void FilesAreUploadedInChunksReadBackAndVersioned()
        {
            var client = Administrator();
            var id = Guid.NewGuid();
            var fileName = id + ".txt";
            var first = System.Text.Encoding.UTF8.GetBytes("the first text of the file");
            Assert.Equal(HttpStatusCode.ExpectationFailed, client.Upload(fileName, first, 10, id, "bad checksum").StatusCode);
            Assert.Equal(HttpStatusCode.Created, client.Upload(fileName, first, 10, id).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, client.Post("/api/v1/documents/", NewDocument(id, fileName, "Notes", DateTime.Now)).StatusCode);

            var chunk = ApiClient.Json(client.Get($"/api/v1/files/getfilechunk/{fileName}/4/5"));
            Assert.Equal("first", System.Text.Encoding.UTF8.GetString((byte[])chunk["Buffer"]));
            Assert.Equal(first.Length.ToString(), ApiClient.Text(client.Get("/api/v1/files/filesize/" + fileName)));
            Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.MD5.HashData(first)), ApiClient.Text(client.Get("/api/v1/files/filecrc/" + fileName)));
            Assert.True((bool)ApiClient.Json(client.Get("/api/v1/files/fileexists/" + fileName)));
            Assert.False((bool)ApiClient.Json(client.Get("/api/v1/files/fileexists/missing.txt")));
            Assert.Equal(HttpStatusCode.BadRequest, client.Get("/api/v1/files/fileexists/..%2F..%2Fetc%2Fpasswd").StatusCode);

            var second = System.Text.Encoding.UTF8.GetBytes("the second text");
            Assert.Equal(HttpStatusCode.Created, client.Upload(fileName, second, 10, id).StatusCode);
            Assert.Equal(new[] { 1, 2 }, ApiClient.Json(client.Get("/api/v1/documentversions/" + id)).Select(v => (int)v["Version"]).OrderBy(v => v));
            Assert.Equal("the second text", File.ReadAllText(Path.Combine(configuration.DocumentDirectoryPath, fileName)));

            Assert.Equal(HttpStatusCode.OK, client.Post($"/api/v1/documentversions/makecurrent/{id}/1").StatusCode);
            Assert.Equal("the first text of the file", File.ReadAllText(Path.Combine(configuration.DocumentDirectoryPath, fileName)));
            Assert.Equal(3, ApiClient.Json(client.Get("/api/v1/documentversions/" + id)).Count());

            Assert.Equal(HttpStatusCode.OK, client.Post($"/api/v1/documentversions/makecurrent/{id}/3").StatusCode);
            Assert.Equal("the first text of the file", File.ReadAllText(Path.Combine(configuration.DocumentDirectoryPath, fileName)));
            Assert.Equal(4, ApiClient.Json(client.Get("/api/v1/documentversions/" + id)).Count());
        }

        [Fact]
        public void TextSearchFindsADocumentOnceTheIndexJobHasRun()
        {
            var client = Administrator();
            var id = Guid.NewGuid();
            var fileName = id + ".txt";
            Assert.Equal(HttpStatusCode.Created, client.Upload(fileName, System.Text.Encoding.UTF8.GetBytes("a hippopotamus in the river"), 100, id).StatusCode);
            Assert.Equal(HttpStatusCode.Accepted, client.Post("/api/v1/documents/", NewDocument(id, fileName, "Animals", DateTime.Now)).StatusCode);

            // The index is written by the background job, so the search is repeated until it has run.
            JObject found = null;
            for (int i = 0; i < 100; i++)
            {
                var response = client.Post("/api/v1/documents/getsortedandfiltered", new { SearchText = "hippopotamus", SortOrder = "Ascending", PageNumber = 1, PageSize = 10 });
                found = response.IsSuccessStatusCode ? (JObject)ApiClient.Json(response) : null;
                if (found != null && found["FilteredDocuments"].Any())
                    break;
                Thread.Sleep(200);
            }
            Assert.Equal(new[] { id.ToString() }, found["FilteredDocuments"].Select(d => (string)d["DocumentId"]));
        }

        [Fact]
        public void LargeJsonAnswersAreCompressedWhenTheClientAcceptsGzip()
        {
            var client = Administrator();
            var groupId = NewLabelGroup(client, "Many");
            for (int i = 0; i < 40; i++)
                NewLabel(client, groupId, "Label number " + i);

            var compressed = client.Send(HttpMethod.Get, "/api/v1/labels/", acceptEncoding: "gzip");
            Assert.Equal("gzip", compressed.Content.Headers.ContentEncoding.Single());
            using (var reader = new StreamReader(new GZipStream(compressed.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress)))
            {
                Assert.Contains("Label number 39", reader.ReadToEnd());
            }
            Assert.Empty(client.Get("/api/v1/labels/").Content.Headers.ContentEncoding);
            Assert.Empty(client.Send(HttpMethod.Get, "/verify", acceptEncoding: "gzip").Content.Headers.ContentEncoding);
        }
    }
}
