/*
 * Serves HTTP endpoints under /api/v1/documentversions that list a document's version records,
 * report whether versioning is switched on, and roll a document back to a chosen version. A
 * rollback keeps the live file name fixed: the latest file is renamed to an archived name carrying
 * its version number, the chosen version's bytes are copied into the live name, and a new record
 * numbered one above the latest is saved pointing at that live name.
 */
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Microsoft.EntityFrameworkCore;
using Nancy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace priroRo.Organizer.OP.Server.API
{
    public class DocumentVersionModule : BaseModule
    {
        public DocumentVersionModule() : base("/api/v1/documentversions")
        {
            Get["/{id}"] = p => GetDocumentVersionsById(p.id);
            Get["/isenabled"] = _ => IsEnabled();
            Post["/makecurrent/{id}/{version:int}"] = p => MakeCurrent(p.id, p.version);
        }

        private List<DocumentVersion> GetDocumentVersionsById(string id)
        {
            return DB.DocumentVersions.Where(v => v.DocumentId == id).ToList();
        }

        private bool IsEnabled()
        {
            return Settings.VersioningEnabled;
        }

        private dynamic MakeCurrent(string id, int version)
        {
            // The permission check comes before any database read or disk change, so a refused
            // caller leaves nothing altered.
            if (CheckUserPermission(Permission.Document_Edit) == false) return HttpStatusCode.Unauthorized;

            // First throws when the document has no versions, and Single below throws when the
            // requested version is missing or duplicated; both run before any file is moved.
            var latest = DB.DocumentVersions.Where(d => d.DocumentId == id).OrderByDescending(d => d.Version).First();
            var selected = DB.DocumentVersions.Single(d => d.DocumentId == id && d.Version == version);

            string latestFileName = latest.FileName;
            string latestFilePath = Path.Combine(this.RepositoryDirectory, latestFileName);
            // For a latest record with FileName "report.pdf" and Version 3, this gives
            // "report_3.pdf".
            string latestVersionArchivedFileName = Path.GetFileNameWithoutExtension(latest.FileName) + "_" + latest.Version.ToString() + Path.GetExtension(latest.FileName);
            string latestVersionArchivedFilePath = Path.Combine(this.RepositoryDirectory, latestVersionArchivedFileName);

            File.Move(latestFilePath, latestVersionArchivedFilePath);
            // The latest version itself is copied back from the name it was just moved to.
            string restoredFilePath = Path.Combine(this.RepositoryDirectory, version == latest.Version ? latestVersionArchivedFileName : selected.FileName);
            File.Copy(restoredFilePath, latestFilePath);

            // The latest record now follows its bytes to the archived name, since the live name is
            // about to hold the restored content.
            latest.FileName = latestVersionArchivedFileName;

            // With the example above, the new record is version 4 with FileName "report.pdf".
            var copy = new DocumentVersion
            {
                DocumentId = id,
                Version = latest.Version + 1,
                CreatedOn = DateTime.Now,
                CreatedBy = this.Context.CurrentUser.UserName,
                Notes = $"Rolled back to version {version}",
                FileName = latestFileName
            };

            DB.DocumentVersions.Add(copy);

            DB.SaveChanges();

            return HttpStatusCode.OK;
        }
    }
}
