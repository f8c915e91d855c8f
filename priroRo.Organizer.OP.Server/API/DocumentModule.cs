/*
 * Exposes document operations over HTTP through a Nancy module: fetching one document, creating,
 * listing with sorting and filtering, attaching a label, updating and soft-deleting. Every lookup
 * starts from DocumentsForClient, and the write paths check a permission first, save through the
 * shared DB context, then write a log entry and refresh the search index for the affected
 * document. The listing builds a page of documents plus a weighted label cloud, either by
 * composing a database query or by delegating free-text search to AdvanceSearch and reloading its
 * hits from the database.
 */
using PriroRo.Organizer.Lucene;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using LinqKit;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace priroRo.Organizer.OP.Server.API
{
    public class DocumentModule : BaseModule
    {
        /// <summary>
        /// Each route delegate only forwards the bound route parameters to a private handler, so
        /// status codes and bodies come entirely from those handlers.
        /// </summary>
        public DocumentModule() : base("/api/v1/documents")
        {
            Get["/{id}"] = p =>
            {
                return GetDocumentById(p.id);
            };

            Post["/"] = p =>
            {
                return InsertDocument();
            };

            Post["/getsortedandfiltered"] = p =>
            {
                return GetDocuments();
            };

            Post["/{id}/addlabel/{labelId}"] = p =>
            {
                return AddLabel(p.id, p.labelId);
            };

            Put["/{id}"] = p =>
            {
                return UpdateDocument(p.id);
            };

            Delete["/{id}"] = p =>
            {
                return DeleteDocument(p.id);
            };
        }

        private object GetDocumentById(string id)
        {
            // SingleOrDefault returns null when nothing matches and throws if more than one
            // document shares the id.
            Document document = DocumentsForClient().AsDocumentAggregate().SingleOrDefault(d => d.DocumentId == id);

            if (document == null)
            {
                return HttpStatusCode.NotFound;
            }

            // The thumbnail is attached only after the document is found, so a 404 costs no
            // thumbnail work.
            document.AddDocumentThumbnail();

            return document;
        }

        private object InsertDocument()
        {
            if (!CheckUserPermission(Permission.Document_Add))
            {
                return HttpStatusCode.Unauthorized;
            }

            // Binding runs before validation is checked, so a rejected body still yields a
            // BadRequest rather than an exception.
            Document document = this.BindAndValidate<Document>();

            if (!ModelValidationResult.IsValid)
            {
                return HttpStatusCode.BadRequest;
            }

            // The same timestamp is reused as the version's CreatedOn below, so the document and
            // its first version carry identical times.
            document.DateLastUpdated = DateTime.Now;

            DB.Documents.Add(document);

            DB.SaveChanges();

            AddLogEntry(ActionType.Add, ObjectType.Document, document);

            AddUpdateSearchIndex(document.DocumentId);

            // The first version record is created after the document has been saved, and needs its
            // own SaveChanges; it always starts at version 1 and points at the file name just
            // posted.
            DocumentVersion version = new DocumentVersion();
            version.DocumentId = document.DocumentId;
            version.Version = 1;
            version.CreatedOn = document.DateLastUpdated;
            version.CreatedBy = this.Context.CurrentUser.UserName;
            version.Notes = "Original File";
            version.FileName = document.FileName;

            DB.DocumentVersions.Add(version);
            DB.SaveChanges();

            // The Location header appends the new document's ID to the request URL, so a POST to
            // /api/v1/documents gives /api/v1/documents/{ID}; the response is 202 with no body.
            string location = string.Format("{0}/{1}", this.Context.Request.Url, document.ID);

            return new Response { StatusCode = HttpStatusCode.Accepted }
                .WithHeader("Location", location);
        }

        private SortAndFilterReturnValue GetDocuments()
        {
            Criteria viewModel = this.BindAndValidate<Criteria>();

            SortAndFilterReturnValue returnValue = new SortAndFilterReturnValue();

            returnValue.WeightedLabels = new List<WeightedLabel>();

            Dictionary<string, LabelDto> weightedLabels = new Dictionary<string, LabelDto>();

            IQueryable<Document> initialDocs = DocumentsForClient();
            // The total is counted before any filter is applied, so the client can show filtered
            // against overall numbers.
            returnValue.TotalNumberOfDocuments = initialDocs.Count();

            // With no search text the whole query is composed in LINQ against the database;
            // otherwise the text search engine picks and orders the documents.
            if (string.IsNullOrWhiteSpace(viewModel.SearchText))
            {
                var returnVal = initialDocs;

                if (viewModel.FromDate != null)
                {
                    DateTime start = viewModel.FromDate.Value.Date;
                    // Adding one day to ThroughDate makes the range include the whole last day: a
                    // ThroughDate on the 5th gives an upper bound of midnight at the start of the
                    // 6th, compared with a strict less-than. Without a ThroughDate there is no upper end.
                    DateTime finish = viewModel.ThroughDate.HasValue ? viewModel.ThroughDate.Value.Date.AddDays(1) : DateTime.MaxValue;
                    // Only the exact value CREATED filters on import date; any other DateFilter,
                    // including null, filters on last update date.
                    if (viewModel.DateFilter == "CREATED")
                    {
                        returnVal = returnVal.Where(d => d.DateImported >= start && d.DateImported < finish);
                    }
                    else
                    {
                        returnVal = returnVal.Where(d => d.DateLastUpdated >= start && d.DateLastUpdated < finish);
                    }
                }

                // ShowOnlyUntagged overrides the label and category selections, which are ignored
                // entirely in that case.
                if(viewModel.ShowOnlyUntagged)
                {
                    returnVal = returnVal.Where(d => d.DocumentLabels.Count == 0);
                }
                else
                {
                    if (viewModel.SearchLabelIDs.Any())
                    {
                        // Each selected label adds its own Where, so a document must carry every
                        // selected label, not just one of them.
                        foreach (string labelID in viewModel.SearchLabelIDs)
                        {
                            returnVal = returnVal.Where(d => d.DocumentLabels.Any(l => l.LabelId == labelID));
                        }
                    }

                    if (viewModel.SearchCategoryIDs.Any())
                    {
                        foreach (string categoryID in viewModel.SearchCategoryIDs)
                        {
                            // Categories are matched the same way: the document needs at least one
                            // label from each selected label group.
                            returnVal = returnVal.Where(d => d.DocumentLabels.Any(l => l.Label.LabelGroup.LabelGroupId == categoryID));
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(viewModel.DocumentFilter))
                {
                    // AsExpandable lets LinqKit expand the Or-composed predicate into an
                    // expression the query provider can translate.
                    returnVal = returnVal
                        .AsExpandable()
                        .Where(GetDocumentFilterPredicate(viewModel.DocumentFilter));
                }

                // Unrecognised or missing sort orders fall through to name descending.
                if (viewModel.SortOrder == "Ascending")
                {
                    returnVal = returnVal.OrderBy(d => d.DateImported);
                }
                else if (viewModel.SortOrder == "Descending")
                {
                    returnVal = returnVal.OrderByDescending(d => d.DateImported);
                }
                else if (viewModel.SortOrder == "NameAZ")
                {
                    returnVal = returnVal.OrderBy(d => d.Name);
                }
                else
                {
                    returnVal = returnVal.OrderByDescending(d => d.Name);
                }

                // The filtered count is taken before paging; PageNumber is 1-based, so page 3 with
                // size 20 skips 40 documents and takes the next 20.
                returnValue.FilteredNumberOfDocuments = returnVal.Count();
                returnValue.FilteredDocuments = returnVal
                    .AsDocumentAggregate()
                    .Skip((viewModel.PageNumber - 1) * viewModel.PageSize)
                    .Take(viewModel.PageSize)
                    .ToList();

                // Label counts cover all filtered documents, not just the current page, and leave
                // out labels already selected since every result carries them.
                List<LabelDto> chart = returnVal
                    .SelectMany(d => d.DocumentLabels)
                    .Where(l => !viewModel.SearchLabelIDs.Contains(l.LabelId))
                    .GroupBy(l => l.LabelId)
                    .Select(g => new LabelDto { LabelId = g.Key, Count = g.Count() })
                    .ToList();

                chart.ForEach(l =>
                {
                    weightedLabels[l.LabelId] = l;
                });
            }

            else
            {
                // Label and category ids are parsed as GUIDs here, so a non-GUID id makes
                // Guid.Parse throw a FormatException.
                SearchResults searchResults = AdvanceSearch.Search(new SearchCriteria
                {
                    SearchText = viewModel.SearchText,
                    SortOrder = viewModel.SortOrder,
                    SearchCategoryIDs = new HashSet<Guid>(viewModel.SearchCategoryIDs.Select(id => Guid.Parse(id))),
                    SearchLabelIDs = new HashSet<Guid>(viewModel.SearchLabelIDs.Select(id => Guid.Parse(id))),
                    DocumentFilter = viewModel.DocumentFilter,
                    PageNumber = viewModel.PageNumber,
                    PageSize = viewModel.PageSize,
                    DateFilter = viewModel.DateFilter,
                    FromDate = viewModel.FromDate,
                    ThroughDate = viewModel.ThroughDate,
                    ShowOnlyUntagged = viewModel.ShowOnlyUntagged
                });

                returnValue.FilteredNumberOfDocuments = searchResults.FilteredNumberOfDocuments;

                // Search hits are reloaded through DocumentsForClient, so hits the client may not
                // see are dropped; the dictionary is keyed by ID to restore the search engine's
                // ordering below.
                IQueryable<Document> filteredDocs = DocumentsForClient().AsDocumentAggregate()
                    .Where(doc => searchResults.FilteredDocuments.Select(g => g.ToString()).Contains(doc.DocumentId));

                Dictionary<Guid, Document> dic = filteredDocs.ToDictionary(d => d.ID);

                bool chartError = false;
                // Walking the search results rather than the query output keeps the engine's rank
                // order; any hit missing from the database sets chartError.
                foreach (Guid doc in searchResults.FilteredDocuments)
                {
                    if (dic.ContainsKey(doc))
                    {
                        returnValue.FilteredDocuments.Add(dic[doc]);
                    }
                    else
                    {
                        chartError = true;
                    }
                }

                // When some hits were dropped, the engine's label weights no longer match the
                // returned documents, so counts are recomputed from the documents actually found.
                if (chartError)
                {
                    List<LabelDto> chart = filteredDocs
                    .SelectMany(d => d.DocumentLabels)
                    .Where(l => !viewModel.SearchLabelIDs.Contains(l.LabelId))
                    .GroupBy(l => l.LabelId)
                    .Select(g => new LabelDto { LabelId = g.Key, Count = g.Count() })
                    .ToList();

                    chart.ForEach(l =>
                    {
                        weightedLabels[l.LabelId] = l;
                    });
                }
                else
                {
                    // Otherwise the engine's label weights are used as they come, again excluding
                    // labels the user already selected.
                    foreach (KeyValuePair<Guid, int> label in searchResults.WeightedLabels.Where(l => !viewModel.SearchLabelIDs.Contains(l.Key.ToString())))
                    {
                        weightedLabels.Add(label.Key.ToString(), new LabelDto { LabelId = label.Key.ToString(), Count = label.Value });
                    }
                }
            }

            if (weightedLabels.Count > 0)
            {
                // Labels unknown to the database are discarded before weighting, so the cloud
                // never references a missing label.
                Dictionary<string, Label> labelsInDatabase = DB.Labels.AsLabelAggregate().ToDictionary(l => l.LabelId);
                weightedLabels = weightedLabels.Where(d => labelsInDatabase.Keys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value);

                Dictionary<string, LabelDto>.ValueCollection labels = weightedLabels.Values;

                // DefaultIfEmpty makes Max and Min return 0 instead of throwing if the filtering
                // above removed every label.
                int maxCount = labels.Select(g => g.Count).DefaultIfEmpty().Max();
                int minCount = labels.Select(g => g.Count).DefaultIfEmpty().Min();

                // Counts are scaled between min and max: with counts 2, 5 and 8, count 5 gives 3/6
                // of 100, which is 50 percent and weight 3. If all counts are equal, 0f divided by
                // 0 is NaN and weight 3 comes from the fallback in GetWeightFromPercentage.
                returnValue.WeightedLabels = labels.Select(g => new WeightedLabel
                {
                    Label = labelsInDatabase[g.LabelId],
                    Weight = GetWeightFromPercentage(((float)(g.Count - minCount) / (maxCount - minCount)) * 100.0f),
                    Count = g.Count
                })
                    .OrderBy(g => g.Label.Keyword).ToList();
            }

            // Thumbnails are added last, once, for whichever branch filled the page.
            foreach (Document doc in returnValue.FilteredDocuments)
            {
                doc.AddDocumentThumbnail();
            }

            return returnValue;
        }

        private object AddLabel(string id, string labelId)
        {
            // Either edit or add permission is enough to attach a label.
            if (!CheckUserPermission(Permission.Document_Edit) && !CheckUserPermission(Permission.Document_Add))
            {
                return HttpStatusCode.Unauthorized;
            }

            Document document = DocumentsForClient()
                .AsDocumentAggregate()
                .SingleOrDefault(d => d.DocumentId == id);

            if (document == null)
            {
                return HttpStatusCode.NotFound;
            }

            Label label = DB.Labels.SingleOrDefault(l => l.LabelId == labelId);

            if (label == null)
            {
                return HttpStatusCode.NotFound;
            }

            // The link is only added when not present, so repeating the call returns OK without
            // saving, logging or reindexing.
            if (document.DocumentLabels.Count(dl => dl.DocumentId == id && dl.LabelId == labelId) == 0)
            {
                document.DocumentLabels.Add(new DocumentLabels { Document = document, Label = label });

                DB.SaveChanges();

                AddLogEntry(ActionType.Update, ObjectType.Document, document);

                AddUpdateSearchIndex(document.DocumentId);
            }

            return HttpStatusCode.OK;
        }

        private object UpdateDocument(string id)
        {
            if (!CheckUserPermission(Permission.Document_Edit))
            {
                return HttpStatusCode.Unauthorized;
            }

            PostedDocument postedDocument = this.BindAndValidate<PostedDocument>();

            // The id in the route must equal the id in the body, so a body cannot be applied to a
            // different document.
            if (!ModelValidationResult.IsValid || id != postedDocument.ID)
            {
                return HttpStatusCode.BadRequest;
            }

            Document document = DocumentsForClient()
                .AsDocumentAggregate()
                .SingleOrDefault(d => d.DocumentId == id);

            if (document == null)
            {
                return HttpStatusCode.NotFound;
            }

            // SetValues copies the posted object's matching scalar properties onto the tracked
            // entity; Thumbnail is then assigned on its own.
            DB.Entry(document).CurrentValues.SetValues(postedDocument);
            document.Thumbnail = postedDocument.Thumbnail;

            // Labels missing from the posted list are detached; posted labels the document lacks
            // are not added here. ToList takes a copy so the collection can change while looping.
            foreach (DocumentLabels documentLabel in document.DocumentLabels.ToList())
            {
                if (postedDocument.Labels.Count(l => l.ID == documentLabel.LabelId) == 0)
                {
                    document.DocumentLabels.Remove(documentLabel);
                }
            }

            // Set after SetValues so a posted DateLastUpdated cannot overwrite the server time.
            document.DateLastUpdated = DateTime.Now;

            try
            {
                DB.SaveChanges();
                AddLogEntry(ActionType.Update, ObjectType.Document, document);

                AddUpdateSearchIndex(postedDocument.ID);
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
            {
                return HttpStatusCode.NotFound;
            }

            return HttpStatusCode.OK;
        }

        private object DeleteDocument(Guid id)
        {
            if (!CheckUserPermission(Permission.Document_Delete))
            {
                return HttpStatusCode.Unauthorized;
            }

            Document document = DocumentsForClient().SingleOrDefault(d => d.DocumentId == id.ToString());

            if (document == null)
            {
                return HttpStatusCode.NotFound;
            }

            // Deletion is soft: the row stays and is flagged, and the index is refreshed so the
            // document can drop out of search.
            document.IsDeleted = true;
            document.DateDeleted = DateTime.UtcNow;

            DB.SaveChanges();

            AddUpdateSearchIndex(document.DocumentId);
            AddLogEntry(ActionType.Delete, ObjectType.Document, document);

            return document;
        }

        /// <summary>
        /// The predicate starts from False and ORs one file-name suffix test per extension, so an
        /// unknown filter value leaves it False and matches no document.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<Document, bool>> GetDocumentFilterPredicate(string documentFilter)
        {
            var predicate = PredicateBuilder.False<Document>();

            string[] fileTypes = new string[0];
            if (documentFilter == "XPS")
            {
                fileTypes = new string[] { ".xps" };
            }
            else if (documentFilter == "OFFICE")
            {
                fileTypes = new string[] { ".doc", ".docx", ".ppt", ".pptx", ".xls", ".xlsx" };
            }
            else if (documentFilter == "PICTURE")
            {
                fileTypes = new string[] { ".bmp", ".dib", ".jpg", ".jpeg", ".jpe", ".gif", ".tif", ".tiff", ".png" };
            }
            else if (documentFilter == "PDF")
            {
                fileTypes = new string[] { ".pdf" };
            }

            foreach (string tempFilter in fileTypes)
            {
                // Each iteration captures its own tempFilter, so every OR clause tests a different
                // extension.
                predicate = Utility.Or(predicate, d => d.FileName.EndsWith(tempFilter));
            }

            return predicate;
        }

        /// <summary>
        /// Maps a 0 to 100 percentage to weights 1 to 5 in bands at 20, 40, 60 and 90; a NaN input
        /// fails every comparison and reaches the final return of 3.
        /// </summary>
        private int GetWeightFromPercentage(float weightPercent)
        {
            if (weightPercent >= 90)
            {
                return 5;
            }
            else if (weightPercent >= 60)
            {
                return 4;
            }
            else if (weightPercent >= 40)
            {
                return 3;
            }
            else if (weightPercent >= 20)
            {
                return 2;
            }
            else if (weightPercent < 20)
            {
                return 1;
            }

            return 3;
        }
    }
}
