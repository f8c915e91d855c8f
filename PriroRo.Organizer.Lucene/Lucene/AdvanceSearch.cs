/*
 * Keeps a Lucene full-text index of documents and answers faceted searches over it through
 * BoboBrowse. Each change (add or update, delete, clear, optimize) opens a new IndexWriter on the
 * shared FSDirectory under INDEX_LOCK and disposes it before the lock is released; Search reads
 * under the same lock. Document text comes either from an in-process PDF reader or from an
 * external extractor program. Each index entry holds the document's id, file name, extension,
 * text, name, comments, label words, label and group ids, and its dates as ticks. Search joins
 * text, file-type and date clauses into one query, adds label selections and a sort, and returns
 * one page of document ids, the total hit count and a count per label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lucene.Net.Store;
using System.IO;
using Lucene.Net.Index;
using PriroRo.Organizer.Lucene.Entities;
using Lucene.Net.Search;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.QueryParsers.Classic;
using BoboBrowse.Net;
using BoboBrowse.Net.Facets;
using BoboBrowse.Net.Facets.Impl;
using System.Text.RegularExpressions;
using Lucene.Net.Util;
using O2S.Components.PDF4NET;
using System.Security.Cryptography;
using System.Reflection;
using System.Diagnostics;
using Field = Lucene.Net.Documents.Field;
using Int64Field = Lucene.Net.Documents.Int64Field;

namespace PriroRo.Organizer.Lucene
{
    public static class AdvanceSearch
    {
        /// <summary>
        /// Serializes every writer and every search within this process only; other processes are
        /// held off solely by Lucene's write.lock file.
        /// </summary>
        private static object INDEX_LOCK = new object();

        /// <summary>
        /// These field names are shared between AddFileToLuceneIndex and the search side, so a
        /// rename must change both at once.
        /// </summary>
        private const string FILE_NAME          = "filename";
        private const string FILE_TEXT          = "content";
        private const string FILE_EXT           = "extension";
        private const string DOCUMENT_ID        = "id";
        private const string DOCUMENT_NAME      = "name";
        private const string DOCUMENT_NAME_FOR_SORTING = "name-for-sorting";
        private const string DOCUMENT_COMMENT   = "comment";
        private const string DOCUMENT_EDOCID    = "edocid";
        private const string DOCUMENT_LABELS    = "label";
        private const string DOCUMENT_LABELGROUPS = "labelgroup";
        private const string DOCUMENT_CREATED_DATE = "created-date";
        private const string DOCUMENT_MODIFIED_DATE = "modified-date";
        private const string LABEL_ID           = "label-id";
        private const string LABELGROUP_ID      = "labelgroup-id";
        /// <summary>
        /// Stored in the label-id field of a document without labels, so ShowOnlyUntagged can
        /// select it as a facet value; Search leaves it out of WeightedLabels.
        /// </summary>
        private const string NO_LABELS_APPLIED_TEXT = "NO_LABELS_APPLIED";

        /// <summary>
        /// Must be set before Directory is first read, since that is when the folder is created and
        /// opened.
        /// </summary>
        public static string IndexDirectory { get; set; }
        /// <summary>
        /// File names given to GetFileText are combined with this folder.
        /// </summary>
        public static string DocumentDirectory { get; set; }
        /// <summary>
        /// When blank, the extractor program is looked for beside the executing assembly.
        /// </summary>
        public static string TextExtractPath { get; set; }

        /// <summary>
        /// Opened on the first read of Directory and reused afterwards; it is not reopened if
        /// IndexDirectory changes later.
        /// </summary>
        private static FSDirectory directory;
        /// <summary>
        /// Every read makes sure the folder exists, opens the store once, and clears a leftover
        /// write.lock before handing back the cached store.
        /// </summary>
        private static FSDirectory Directory
        {
            get
            {                
                // Creating the folder first gives FSDirectory.Open and DirectoryReader.IndexExists
                // a real path even before anything has been indexed.
                if (!System.IO.Directory.Exists(IndexDirectory))
                    System.IO.Directory.CreateDirectory(IndexDirectory);
                if (directory == null)
                    directory = FSDirectory.Open(new DirectoryInfo(IndexDirectory));
                // Only a lock file that no writer holds, left behind by one that ended, is removed;
                // a writer of another program keeps its lock.
                if (!IndexWriter.IsLocked(directory))
                {
                    var lockFilePath = Path.Combine(IndexDirectory, "write.lock");
                    if (File.Exists(lockFilePath))
                        File.Delete(lockFilePath);
                }

                return directory;
            }
        }

        /// <summary>
        /// The text is extracted before INDEX_LOCK is taken, so a slow external extraction does not
        /// block other writers or searches.
        /// </summary>
        public static void AddUpdateFileToLuceneIndex(Document document)
        {
            var documentContent = GetFileText(document.FileName);
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            lock (INDEX_LOCK)
            {
                // Disposing the writer at the end of the using block writes the changes and frees
                // write.lock for the next call.
                using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    AddFileToLuceneIndex(document, documentContent, writer);
                    analyzer.Dispose();
                }
            }
        }

        /// <summary>
        /// Used when the caller already has the text; it skips extraction but otherwise replaces
        /// the entry in the same way.
        /// </summary>
        public static void AddUpdateFileToLuceneIndex(Document document, string documentContent)
        {
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            lock (INDEX_LOCK)
            {
                using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    AddFileToLuceneIndex(document, documentContent, writer);
                    analyzer.Dispose();
                }
            }
        }

        /// <summary>
        /// The filename field is not analyzed, so only entries whose stored name matches exactly,
        /// including case, are removed; "Report.pdf" does not remove "report.pdf".
        /// </summary>
        public static void DeleteFileFromLuceneIndex(string filename)
        {
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            lock (INDEX_LOCK)
            {
                using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    var filenameQuery = new TermQuery(new Term(FILE_NAME, filename));
                    writer.DeleteDocuments(filenameQuery);
                    analyzer.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the entry with this id; an id that is not in the index leaves it unchanged.
        /// </summary>
        public static void DeleteDocumentFromLuceneIndex(Guid id)
        {
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            lock (INDEX_LOCK)
            {
                using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    writer.DeleteDocuments(new Term(DOCUMENT_ID, id.ToString()));                            
                    analyzer.Dispose();
                }
            }
        }
            
        /// <summary>
        /// OpenMode.CREATE starts a fresh index over the old one, and DeleteAll drops anything
        /// left. Any exception, including one from opening the directory, gives false; otherwise
        /// the result is true.
        /// </summary>
        public static bool ClearLuceneIndex()
        {
            try
            {
                var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
                lock (INDEX_LOCK)
                {
                    using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer) { OpenMode = OpenMode.CREATE }))
                    {
                        writer.DeleteAll();
                        analyzer.Dispose();
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges every segment into one. INDEX_LOCK is held the whole time, so searches in this
        /// process wait until the merge ends.
        /// </summary>
        public static void Optimize()
        {
            var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
            lock (INDEX_LOCK)
            {
                using (var writer = new IndexWriter(Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                {
                    analyzer.Dispose();
                    writer.ForceMerge(1);                       
                }
            }
        }

        /// <summary>
        /// Deleting by id first makes the call an upsert: a document already in the index is
        /// replaced rather than duplicated. IsDeleted set to true only deletes, while null or false
        /// re-adds. The caller owns the writer and disposes it.
        /// </summary>
        private static void AddFileToLuceneIndex(Document document, string documentContent, IndexWriter writer)
        {
            writer.DeleteDocuments(new Term(DOCUMENT_ID, document.ID.ToString()));
            
            if (document.IsDeleted != true)
            {
                var doc = new global::Lucene.Net.Documents.Document();
                // The id and file name are stored and indexed as single exact terms, which the
                // delete methods match and from which Search reads the id back.
                doc.Add(new Field(DOCUMENT_ID, document.ID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                doc.Add(new Field(FILE_NAME, document.FileName, Field.Store.YES, Field.Index.NOT_ANALYZED));
                // Kept with the dot and in lower case, the form GetDocumentFilterQuery matches
                // exactly.
                doc.Add(new Field(FILE_EXT, Path.GetExtension(document.FileName).ToLowerInvariant(), Field.Store.NO, Field.Index.NOT_ANALYZED));
                // The text is analyzed for searching but not stored, so the index never hands it
                // back.
                doc.Add(new Field(FILE_TEXT, documentContent, Field.Store.NO, Field.Index.ANALYZED));
                // The name is indexed twice: analyzed for word search, and whole in
                // DOCUMENT_NAME_FOR_SORTING for the name sort in AddSortOrder.
                doc.Add(new Field(DOCUMENT_NAME, document.Name ?? "", Field.Store.NO, Field.Index.ANALYZED));
                doc.Add(new Field(DOCUMENT_NAME_FOR_SORTING, document.Name ?? "", Field.Store.NO, Field.Index.NOT_ANALYZED));
                doc.Add(new Field(DOCUMENT_EDOCID, document.PriroRoID, Field.Store.NO, Field.Index.ANALYZED));
                doc.Add(new Field(DOCUMENT_COMMENT, document.Comments ?? "", Field.Store.NO, Field.Index.ANALYZED));
                // Dates are stored as tick counts in Int64Field so that GetDateFilterQuery's
                // numeric ranges and the INT64 sort in AddSortOrder can use them.
                doc.Add(new Int64Field(DOCUMENT_CREATED_DATE, document.DateImported.Ticks, Field.Store.NO));
                doc.Add(new Int64Field(DOCUMENT_MODIFIED_DATE, document.DateLastUpdated.Ticks, Field.Store.NO));
                // All label keywords go into one analyzed field, so a word search can match any
                // label. Group names are joined once per label, so two labels in the same group
                // repeat that group's name.
                doc.Add(new Field(DOCUMENT_LABELS, string.Join(" ", document.Labels.Select(l => l.Keyword).ToList()), Field.Store.NO, Field.Index.ANALYZED));
                doc.Add(new Field(DOCUMENT_LABELGROUPS, string.Join(" ", document.Labels.Select(l => l.LabelGroup.Name).ToList()), Field.Store.NO, Field.Index.ANALYZED));

                if (document.Labels.Count > 0)
                {
                    // Each label adds its own label-id value for the multi-value facet, while
                    // Distinct keeps one labelgroup-id per group; two labels in group G give two
                    // label-id values and a single G.
                    foreach (var l in document.Labels)
                        doc.Add(new Field(LABEL_ID, l.ID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));

                    foreach (var labelGroupId in document.Labels.Select(l => l.LabelGroup.ID).Distinct())
                        doc.Add(new Field(LABELGROUP_ID, labelGroupId.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
                }
                else  //add a tag to untagged documents
                    doc.Add(new Field(LABEL_ID, NO_LABELS_APPLIED_TEXT, Field.Store.YES, Field.Index.NOT_ANALYZED));

                writer.AddDocument(doc);
            }
        }

        /// <summary>
        /// PDFs are read in-process; any other type goes through an external program whose standard
        /// output becomes the text. Any failure yields an empty string, so indexing still goes
        /// ahead. The ".pdf" check ignores case.
        /// </summary>
        public static string GetFileText(string filename)
        {
            // Path.Combine returns the file name on its own when the name is already a rooted
            // path.
            var filePath = Path.Combine(DocumentDirectory, filename);
            var ext = Path.GetExtension(filePath);

            if (string.Equals(ext, ".pdf", StringComparison.OrdinalIgnoreCase))
                return GetPdfFileText(filePath);
            else
            {
                try
                {
                    //execute the text extraction on a separate 32-bit process

                    using var process = new System.Diagnostics.Process();
                    var textExtractPath = string.IsNullOrWhiteSpace(TextExtractPath)
                        ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                        : TextExtractPath;

                    process.StartInfo.FileName = Path.Combine(textExtractPath, "PriroRo.Organizer.TextExtract.exe");
                    // The path is quoted so that a path containing spaces reaches the extractor as
                    // a single argument.
                    process.StartInfo.Arguments = "\"" + filePath + "\"";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    // All of the output is read before WaitForExit, because waiting first could
                    // stall once the child process fills the redirected pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Get the text of a pdf
        /// </summary>
        private static string GetPdfFileText(string pdfFilePath)
        {
            // Page texts are appended with no separator. Since the catch sits outside the loop, an
            // error on page 3 keeps the text of pages 1 and 2.
            var docContent = new StringBuilder();

            try
            {
                using (var doc = new PDFDocument(pdfFilePath))
                {
                    for (int i = 0; i < doc.Pages.Count; i++)
                    {
                        var importedPage = doc.Pages[i] as PDFFile.PDFImportedPage;
                        docContent.Append(importedPage.ExtractText());
                    }
                }
            }
            catch { /*ignore*/ }

            return docContent.ToString();
        }

        /// <summary>
        /// The text is first parsed as Lucene syntax. On a ParseException every special character
        /// is escaped and the text is parsed again as plain words; "a(b" takes this second route.
        /// </summary>
        private static Query parseQuery(string searchQuery, QueryParser parser)
        {
            try
            {
                return parser.Parse(searchQuery.Trim());
            }
            catch (ParseException)
            {
                return parser.Parse(QueryParser.Escape(searchQuery.Trim()));
            }
        }

        /// <summary>
        /// PageNumber counts from 1; for example, page 3 with PageSize 20 gives Offset 40 and Count
        /// 20.
        /// </summary>
        public static SearchResults Search(SearchCriteria criteria)
        {
            var result = new SearchResults();
            
            var req = new BrowseRequest()
            {
                Count = criteria.PageSize,
                Offset = (criteria.PageNumber - 1) * criteria.PageSize,
            };

            var textQuery = GetSearchTextQuery(criteria.SearchText);
            var fileTypeQuery = GetDocumentFilterQuery(criteria.DocumentFilter);
            var dateQuery = GetDateFilterQuery(criteria.DateFilter, criteria.FromDate, criteria.ThroughDate);
            
            // Every clause present is MUST, so a hit has to satisfy the text, type and date
            // conditions together. When none is present, req.Query stays unset.
            if (textQuery != null || fileTypeQuery != null || dateQuery != null)
            {
                var query = new BooleanQuery();

                if (textQuery != null)
                    query.Add(textQuery, Occur.MUST);
                if (fileTypeQuery != null)
                    query.Add(fileTypeQuery, Occur.MUST);
                if (dateQuery != null)
                    query.Add(dateQuery, Occur.MUST);


                req.Query = query;
            }

            // A SortOrder value that is not recognized leaves the request without a sort.
            req = AddSortOrder(criteria, req);

            // ShowOnlyUntagged overrides the label and category selections, which are then
            // ignored.
            if (criteria.ShowOnlyUntagged)      //only show documents with no labels
            {
                var newLabelSel = new BrowseSelection(LABEL_ID);
                newLabelSel.AddValue(NO_LABELS_APPLIED_TEXT);
                req.AddSelection(newLabelSel); 
            }
            else
            {
                // The AND operation requires every selected label; selecting A and B keeps only
                // documents that carry both.
                if (criteria.SearchLabelIDs.Count > 0)
                {
                    var newLabelSel = new BrowseSelection(LABEL_ID);
                    newLabelSel.SelectionOperation = BrowseSelection.ValueOperation.ValueOperationAnd;
                    foreach (var id in criteria.SearchLabelIDs)
                        newLabelSel.AddValue(id.ToString());
                    req.AddSelection(newLabelSel);
                }

                // Likewise, every selected group must be present, and a document's groups come
                // only from its labels.
                if (criteria.SearchCategoryIDs.Count > 0)                          //if label category selected
                {
                    var newLabelGroupSel = new BrowseSelection(LABELGROUP_ID);
                    newLabelGroupSel.SelectionOperation = BrowseSelection.ValueOperation.ValueOperationAnd;
                    foreach (var id in criteria.SearchCategoryIDs)
                        newLabelGroupSel.AddValue(id.ToString());
                    req.AddSelection(newLabelGroupSel);
                }
            }

            // These handlers must name the same fields as the selections and facet specs, because
            // the BoboIndexReader below is built from them.
            IFacetHandler[] handlers = new IFacetHandler[2];
            handlers[0] = new MultiValueFacetHandler(LABEL_ID);
            handlers[1] = new MultiValueFacetHandler(LABELGROUP_ID);

            // The same default FacetSpec serves both fields, but only the LABEL_ID facets are read
            // back.
            FacetSpec fspec = new FacetSpec();
            req.SetFacetSpec(LABEL_ID, fspec);
            req.SetFacetSpec(LABELGROUP_ID, fspec);

            lock (INDEX_LOCK)
            {
                // A store that was never indexed has no segments yet: nothing matches.
                if (!DirectoryReader.IndexExists(Directory))
                    return result;

                // A reader is opened for each search, so it sees what the writers have committed
                // up to this point.
                var boboBrowser = new BoboBrowser(BoboIndexReader.GetInstance(DirectoryReader.Open(Directory), handlers));

                BrowseResult res = boboBrowser.Browse(req);

                // NumHits counts all matches, while Hits holds only the current page.
                result.FilteredNumberOfDocuments = res.NumHits;

                for (int i = 0; i < res.Hits.Length; i++)
                {
                    var doc = boboBrowser.Doc(res.Hits[i].DocId);
                    result.FilteredDocuments.Add(new Guid(doc.GetField(DOCUMENT_ID).GetStringValue()));
                }

                // Each label id maps to the hit count Bobo reports for it. The untagged marker is
                // skipped because it is not a Guid and new Guid would throw on it.
                foreach (var facet in res.FacetMap[LABEL_ID].GetFacets())
                {
                    if (facet.Value != NO_LABELS_APPLIED_TEXT)      //exclude facet item for untagged documents
                        result.WeightedLabels.Add(new Guid(facet.Value), facet.FacetValueHitCount);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when FromDate is missing, so a ThroughDate on its own adds no filter. .Date
        /// drops the time of day. "CREATED" selects the import date; any other value, null
        /// included, selects the last-update date.
        /// </summary>
        private static Query GetDateFilterQuery(string dateFilter, DateTime? fromDate, DateTime? throughDate)
        {
            Query dateQuery = null;
            if (fromDate != null)
            {
                // Covers midnight at the start of FromDate through midnight at the end of
                // ThroughDate, both ends inclusive; the same day in both gives one full day plus
                // the next midnight tick. Without a ThroughDate the range has no upper end.
                var from = fromDate.Value.Date.Ticks;
                var to = throughDate.HasValue ? throughDate.Value.Date.AddDays(1).Ticks : long.MaxValue;

                if (dateFilter == "CREATED")
                    dateQuery = NumericRangeQuery.NewInt64Range(DOCUMENT_CREATED_DATE, from, to, true, true);
                else
                    dateQuery = NumericRangeQuery.NewInt64Range(DOCUMENT_MODIFIED_DATE, from, to, true, true);
            }

            return dateQuery;
        }

        /// <summary>
        /// SearchText must not be null, because Replace is called on it. Text that is empty or made
        /// only of wildcards gives null and therefore no text clause.
        /// </summary>
        private static Query GetSearchTextQuery(string searchText)
        {
            Query textSearchQuery = null;

            string searchQuery = searchText;
            // For example, "*" or "?*" leaves nothing after the replacements, so no clause is
            // built.
            if (!string.IsNullOrWhiteSpace(searchQuery.Replace("*", "").Replace("?", ""))) //if just wildcards, then wildcard only applies to tag query so exclude
            {
                //well formed means the search text has no special characters and is single word
                var isOneWordPattern = new Regex(@"^\w+$");

                // "invoice" becomes the prefix search "invoice*", while "two words" is left as it
                // is. "NOT draft" becomes "*:* AND NOT draft", which matches everything except
                // draft.
                if (isOneWordPattern.IsMatch(searchQuery))          //if 1 word query, append wildcard
                    searchQuery += "*";
                else if(searchQuery.StartsWith("NOT"))              //automatically match all when only a NOT is present
                    searchQuery = "*:* AND " + searchQuery;

                var analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48);
                // A term without a field prefix is searched in all six fields.
                var queryParser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, new[] 
                    {
                        DOCUMENT_NAME, 
                        DOCUMENT_COMMENT,
                        DOCUMENT_EDOCID, 
                        DOCUMENT_LABELS,
                        DOCUMENT_LABELGROUPS,
                        FILE_TEXT
                    }, analyzer);

                // This only covers text that begins with "*", such as "*voice". A leading wildcard
                // later on, as in "a *b", fails the first parse and falls back to the escaped
                // form.
                if (searchQuery.StartsWith("*"))
                    queryParser.AllowLeadingWildcard = true;
                
                textSearchQuery = parseQuery(searchQuery, queryParser);
            }

            return textSearchQuery;
        }

        /// <summary>
        /// Blank text gives null and no filter. A known name gives an OR of extension terms. An
        /// unknown name leaves an empty BooleanQuery, which as a MUST clause matches no documents.
        /// </summary>
        private static Query GetDocumentFilterQuery(string documentFilter)
        {
            BooleanQuery fileTypeQuery = null;
            if (!string.IsNullOrWhiteSpace(documentFilter))
            {
                fileTypeQuery = new BooleanQuery();
                string[] fileTypes = new string[] { };
                if (documentFilter == "XPS")
                    fileTypes = new string[] { ".xps" };
                else if (documentFilter == "OFFICE")
                    fileTypes = new string[] { ".doc", ".docx", ".ppt", ".pptx", ".xls", ".xlsx" };
                else if (documentFilter == "PICTURE")
                    fileTypes = new string[] { ".bmp", ".dib", ".jpg", ".jpeg", ".jpe", ".gif", ".tif", ".tiff", ".png" };
                else if (documentFilter == "PDF")
                    fileTypes = new string[] { ".pdf" };

                foreach (var fileType in fileTypes)
                {
                    // These terms match the lower-case, dotted extension written at indexing, so
                    // "photo.JPG" is found under ".jpg".
                    Query extensionQuery = new TermQuery(new Term(FILE_EXT, fileType));
                    fileTypeQuery.Add(extensionQuery, Occur.SHOULD);
                }
            }
            return fileTypeQuery;
        }

        /// <summary>
        /// Sorts by creation ticks (oldest or newest first) or by the whole unanalyzed name (A to Z
        /// or Z to A). The same request object is changed and returned.
        /// </summary>
        private static BrowseRequest AddSortOrder(SearchCriteria criteria, BrowseRequest request)
        {
            if (criteria.SortOrder == "Ascending")
                request.Sort = new Sort(new SortField(DOCUMENT_CREATED_DATE, SortFieldType.INT64, false)).GetSort();
            else if (criteria.SortOrder == "Descending")
                request.Sort = new Sort(new SortField(DOCUMENT_CREATED_DATE, SortFieldType.INT64, true)).GetSort();
            else if (criteria.SortOrder == "NameAZ")
                request.Sort = new Sort(new SortField(DOCUMENT_NAME_FOR_SORTING, SortFieldType.STRING, false)).GetSort();
            else if (criteria.SortOrder == "NameZA")
                request.Sort = new Sort(new SortField(DOCUMENT_NAME_FOR_SORTING, SortFieldType.STRING, true)).GetSort();

            return request;
        }
    }

    /// <summary>
    /// PageNumber starts at 1. Both id sets start empty rather than null, which Search relies on
    /// when it reads Count. DateFilter "CREATED" picks the import date, and any other value the
    /// update date.
    /// </summary>
    public class SearchCriteria
    {
        public SearchCriteria()
        {
            this.SearchLabelIDs = new HashSet<Guid>();
            this.SearchCategoryIDs = new HashSet<Guid>();
        }
        public string SearchText { get; set; }
        public string SortOrder { get; set; }
        public HashSet<Guid> SearchCategoryIDs { get; set; }
        public HashSet<Guid> SearchLabelIDs { get; set; }
        public string DocumentFilter { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string DateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ThroughDate { get; set; }
        public bool ShowOnlyUntagged { get; set; }
    }

    /// <summary>
    /// FilteredDocuments holds this page's ids in hit order, FilteredNumberOfDocuments the total
    /// number of matches, and WeightedLabels a hit count per label id.
    /// </summary>
    public class SearchResults
    {
        public SearchResults()
        {
            this.FilteredDocuments = new List<Guid>();
            this.WeightedLabels = new Dictionary<Guid, int>();
        }
        public List<Guid> FilteredDocuments { get; set; }
        public int FilteredNumberOfDocuments { get; set; }
        public Dictionary<Guid, int> WeightedLabels { get; set; }
    }
}
