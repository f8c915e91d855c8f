// The replacement document service's data: one store for each account, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using DocumentVersion = PriroRo.Organizer.IDataAccess.DocumentVersion;

namespace DocumentApiService
{
    public class Account
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Permissions { get; set; }
        public long QuotaBytes { get; set; }
    }

    public class Criteria
    {
        public string SearchText { get; set; }
        public string SortOrder { get; set; }
        public HashSet<Guid> SearchCategoryIDs { get; set; } = new HashSet<Guid>();
        public HashSet<Guid> SearchLabelIDs { get; set; } = new HashSet<Guid>();
        public bool ShowOnlyUntagged { get; set; }
        public string DocumentFilter { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string DateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ThroughDate { get; set; }
    }

    public class Store
    {
        private static readonly Dictionary<string, string[]> fileTypes = new Dictionary<string, string[]>
        {
            { "XPS", new[] { ".xps" } },
            { "OFFICE", new[] { ".doc", ".docx", ".ppt", ".pptx", ".xls", ".xlsx" } },
            { "PICTURE", new[] { ".bmp", ".dib", ".jpg", ".jpeg", ".jpe", ".gif", ".tif", ".tiff", ".png" } },
            { "PDF", new[] { ".pdf" } }
        };

        public readonly Account Account;
        public readonly Dictionary<Guid, LabelGroup> LabelGroups = new Dictionary<Guid, LabelGroup>();
        public readonly Dictionary<Guid, Label> Labels = new Dictionary<Guid, Label>();
        private readonly Dictionary<Guid, Document> documents = new Dictionary<Guid, Document>();
        private readonly Dictionary<Guid, HashSet<Guid>> documentLabels = new Dictionary<Guid, HashSet<Guid>>();
        private readonly Dictionary<Guid, List<DocumentVersion>> versions = new Dictionary<Guid, List<DocumentVersion>>();
        private readonly List<(Guid objectId, AuditLog entry)> auditLogs = new List<(Guid, AuditLog)>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, MemoryStream> uploads = new Dictionary<string, MemoryStream>();

        public Store(Account account)
        {
            Account = account;
        }

        public Label LabelWithGroup(Label label)
        {
            return new Label
            {
                ID = label.ID, Color = label.Color, Keyword = label.Keyword, LabelGroupID = label.LabelGroupID, SortOrder = label.SortOrder,
                AutoApply = label.AutoApply, AutoApplyWords = label.AutoApplyWords,
                LabelGroup = LabelGroups.TryGetValue(label.LabelGroupID, out var group) ? group : null
            };
        }

        public void DeleteLabel(Guid id)
        {
            Labels.Remove(id);
            foreach (var set in documentLabels.Values)
                set.Remove(id);
        }

        public Document GetDocument(Guid id)
        {
            if (!documents.TryGetValue(id, out var stored))
                return null;
            var document = new Document
            {
                ID = stored.ID, FileName = stored.FileName, DateImported = stored.DateImported, Thumbnail = stored.Thumbnail,
                Comments = stored.Comments, Name = stored.Name, DateLastUpdated = stored.DateLastUpdated, PriroRoID = stored.PriroRoID
            };
            foreach (var labelId in documentLabels[id].Where(Labels.ContainsKey))
                document.Labels.Add(LabelWithGroup(Labels[labelId]));
            return document;
        }

        /// <summary>
        /// Keeps the document with the labels it names that exist; a new one starts at version 1.
        /// </summary>
        public void SaveDocument(Document document, string action)
        {
            var isNew = !documents.ContainsKey(document.ID);
            documents[document.ID] = document;
            documentLabels[document.ID] = new HashSet<Guid>((document.Labels ?? new List<Label>()).Select(l => l.ID).Where(Labels.ContainsKey));
            if (isNew)
                versions[document.ID] = new List<DocumentVersion> { new DocumentVersion { Version = 1, CreatedOn = DateTime.Now, CreatedBy = Account.UserName, FileName = document.FileName, Notes = "Original File" } };
            Audit(document.ID, action);
        }

        public bool AddLabel(Guid documentId, Guid labelId)
        {
            if (!documents.ContainsKey(documentId) || !Labels.ContainsKey(labelId))
                return false;
            documentLabels[documentId].Add(labelId);
            Audit(documentId, "Update");
            return true;
        }

        public bool DeleteDocument(Guid id)
        {
            if (!documents.Remove(id))
                return false;
            Audit(id, "Delete");
            return true;
        }

        public void Audit(Guid objectId, string action)
        {
            auditLogs.Add((objectId, new AuditLog { ID = auditLogs.Count + 1, Time = DateTime.Now, Username = Account.UserName, Action = action }));
        }

        public List<AuditLog> AuditLogs(Guid objectId)
        {
            return auditLogs.Where(a => a.objectId == objectId).Select(a => a.entry).OrderByDescending(a => a.ID).ToList();
        }

        /// <summary>
        /// The documents one of whose versions is the file at this path.
        /// </summary>
        public IEnumerable<Guid> AuditOwners(string path)
        {
            return versions.Where(v => documents.ContainsKey(v.Key) && v.Value.Any(x => x.FileName == path)).Select(v => v.Key).ToList();
        }

        public List<DocumentVersion> Versions(Guid id)
        {
            return versions.TryGetValue(id, out var list) ? list : new List<DocumentVersion>();
        }

        public SortAndFilterReturnValue SortAndFilter(Criteria criteria)
        {
            var all = documents.Keys.Select(GetDocument).ToList();
            IEnumerable<Document> found = all;
            if (!string.IsNullOrWhiteSpace(criteria.SearchText))
                found = found.Where(d => new[] { d.Name, d.Comments, d.FileName, d.PriroRoID }.Concat(d.Labels.Select(l => l.Keyword))
                    .Any(t => t != null && t.IndexOf(criteria.SearchText, StringComparison.OrdinalIgnoreCase) >= 0));
            if (criteria.ShowOnlyUntagged)
                found = found.Where(d => d.Labels.Count == 0);
            else
                found = found.Where(d => criteria.SearchLabelIDs.All(id => d.Labels.Any(l => l.ID == id)) &&
                                         criteria.SearchCategoryIDs.All(id => d.Labels.Any(l => l.LabelGroupID == id)));
            if (!string.IsNullOrWhiteSpace(criteria.DocumentFilter))
                found = found.Where(d => fileTypes.TryGetValue(criteria.DocumentFilter, out var types) && types.Contains(Path.GetExtension(d.FileName).ToLowerInvariant()));
            if (criteria.FromDate.HasValue)
            {
                var through = criteria.ThroughDate.HasValue ? criteria.ThroughDate.Value.Date.AddDays(1) : DateTime.MaxValue;
                found = found.Where(d => (criteria.DateFilter == "CREATED" ? d.DateImported : d.DateLastUpdated) >= criteria.FromDate.Value.Date &&
                                         (criteria.DateFilter == "CREATED" ? d.DateImported : d.DateLastUpdated) < through);
            }
            switch (criteria.SortOrder)
            {
                case "Ascending": found = found.OrderBy(d => d.DateImported); break;
                case "Descending": found = found.OrderByDescending(d => d.DateImported); break;
                case "NameAZ": found = found.OrderBy(d => d.Name); break;
                default: found = found.OrderByDescending(d => d.Name); break;
            }
            var filtered = found.ToList();
            var counts = filtered.SelectMany(d => d.Labels).GroupBy(l => l.ID).Select(g => new { Label = g.First(), Count = g.Count() }).ToList();
            int min = counts.Select(c => c.Count).DefaultIfEmpty().Min(), max = counts.Select(c => c.Count).DefaultIfEmpty().Max();
            return new SortAndFilterReturnValue
            {
                TotalNumberOfDocuments = all.Count,
                FilteredNumberOfDocuments = filtered.Count,
                FilteredDocuments = filtered.Skip((criteria.PageNumber - 1) * criteria.PageSize).Take(criteria.PageSize).ToList(),
                WeightedLabels = counts.Select(c => new WeightedLabel { Label = c.Label, Count = c.Count, Weight = max == min ? 1 : 1 + 4 * (c.Count - min) / (max - min) }).ToList()
            };
        }

        /// <summary>
        /// False when the chunk would take the account over its storage limit.
        /// </summary>
        public bool AppendChunk(FileData chunk)
        {
            var key = chunk.Filename + chunk.ClientId;
            if (files.Values.Sum(f => (long)f.Length) + uploads.Values.Sum(u => u.Length) + chunk.Length > Account.QuotaBytes)
                return false;
            if (!uploads.TryGetValue(key, out var upload))
                uploads[key] = upload = new MemoryStream();
            upload.Write(chunk.Buffer, 0, chunk.Length);
            return true;
        }

        /// <summary>
        /// False when the checksum differs. Replacing a document's file keeps the old one as a
        /// version.
        /// </summary>
        public bool FinishUpload(FileUploadDone done)
        {
            var key = done.Filename + done.ClientId;
            if (!uploads.Remove(key, out var upload))
                return false;
            var content = upload.ToArray();
            if (Convert.ToBase64String(MD5.HashData(content)) != done.Checksum)
                return false;
            if (files.ContainsKey(done.Filename) && versions.TryGetValue(done.DocumentId, out var list))
            {
                var current = list.OrderByDescending(v => v.Version).First();
                current.FileName = Path.GetFileNameWithoutExtension(done.Filename) + "_" + current.Version + Path.GetExtension(done.Filename);
                files[current.FileName] = files[done.Filename];
                list.Add(new DocumentVersion { Version = current.Version + 1, CreatedOn = DateTime.Now, CreatedBy = Account.UserName, FileName = done.Filename, Notes = done.VersionComments });
            }
            files[done.Filename] = content;
            return true;
        }

        public byte[] File(string path)
        {
            return files.TryGetValue(path, out var content) ? content : null;
        }

        /// <summary>
        /// The chosen version's content becomes current again, as a new version.
        /// </summary>
        public bool MakeCurrent(Guid id, int version)
        {
            var list = Versions(id);
            var selected = list.SingleOrDefault(v => v.Version == version);
            if (selected == null)
                return false;
            var current = list.OrderByDescending(v => v.Version).First();
            var currentFileName = current.FileName;
            current.FileName = Path.GetFileNameWithoutExtension(currentFileName) + "_" + current.Version + Path.GetExtension(currentFileName);
            files[current.FileName] = files[currentFileName];
            files[currentFileName] = files[selected.FileName];
            list.Add(new DocumentVersion { Version = current.Version + 1, CreatedOn = DateTime.Now, CreatedBy = Account.UserName, FileName = currentFileName, Notes = "Rolled back to version " + version });
            return true;
        }
    }
}
