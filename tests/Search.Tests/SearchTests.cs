using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Search;
using priroRo.Organizer.OP.SQLiteDAL;
using PriroRo.Organizer.Lucene;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Search.Tests
{
    /// <summary>
    /// The server's store: a migrated SQLite database and a document folder with a PDF, a text
    /// file and a labelled picture, and the search folders set the way the server sets them.
    /// </summary>
    public class StoreFixture
    {
        public readonly Document Pdf, Text, Picture;
        public readonly Label Taxes, Receipts;
        public readonly LabelGroup Finance;

        public StoreFixture()
        {
            var folder = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));
            var configuration = priroRoOrganizerConfiguration.Instance;
            configuration.DatabaseFilePath = Path.Combine(folder, "priroRoOrganizer.db");
            configuration.DocumentDirectoryPath = Path.Combine(folder, "Documents");
            configuration.SearchIndexDirectoryPath = Path.Combine(folder, "Index");
            Directory.CreateDirectory(configuration.DocumentDirectoryPath);
            AdvanceSearch.DocumentDirectory = configuration.DocumentDirectoryPath;
            AdvanceSearch.IndexDirectory = configuration.SearchIndexDirectoryPath;

            var pdf = new PdfDocumentBuilder();
            var font = pdf.AddStandard14Font(Standard14Font.Helvetica);
            pdf.AddPage(PageSize.A4).AddText("quarterly zebra revenue", 12, new PdfPoint(25, 700), font);
            File.WriteAllBytes(Path.Combine(configuration.DocumentDirectoryPath, "Report.PDF"), pdf.Build());
            File.WriteAllText(Path.Combine(configuration.DocumentDirectoryPath, "notes.txt"), "giraffe meeting notes");
            File.WriteAllBytes(Path.Combine(configuration.DocumentDirectoryPath, "scan.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 0, 0 });

            Finance = new LabelGroup { ID = Guid.NewGuid(), Name = "Finance" };
            Taxes = new Label { ID = Guid.NewGuid(), Keyword = "Taxes", Color = "#FF0000", LabelGroup = Finance };
            Receipts = new Label { ID = Guid.NewGuid(), Keyword = "Receipts", Color = "#00FF00", LabelGroup = Finance };
            Pdf = NewDocument("Report.PDF", "Alpha", new DateTime(2020, 1, 10));
            Text = NewDocument("notes.txt", "Bravo", new DateTime(2020, 3, 15));
            Picture = NewDocument("scan.png", "Charlie", new DateTime(2020, 6, 20));
            Picture.DocumentLabels.Add(new DocumentLabels { Document = Picture, Label = Taxes });
            Picture.DocumentLabels.Add(new DocumentLabels { Document = Picture, Label = Receipts });

            using (var db = new priroRoOrganizerContext())
            {
                db.Database.Migrate();
                db.Documents.AddRange(Pdf, Text, Picture);
                db.SaveChanges();
            }
        }

        private static Document NewDocument(string fileName, string name, DateTime imported)
        {
            return new Document
            {
                ID = Guid.NewGuid(),
                FileName = fileName,
                Name = name,
                PriroRoID = name.ToUpperInvariant(),
                DateImported = imported,
                DateLastUpdated = imported
            };
        }

        public void SetDeleted(Document document, bool deleted)
        {
            using (var db = new priroRoOrganizerContext())
            {
                db.Documents.Single(d => d.DocumentId == document.DocumentId).IsDeleted = deleted;
                db.SaveChanges();
            }
        }
    }

    public class SearchTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        /// <summary>
        /// Each test starts from an index holding the three documents, indexed by the job the
        /// server queues.
        /// </summary>
        public SearchTests(StoreFixture store)
        {
            this.store = store;
            store.SetDeleted(store.Text, false);
            Assert.True(AdvanceSearch.ClearLuceneIndex());
            foreach (var document in new[] { store.Pdf, store.Text, store.Picture })
                SearchIndexHelper.IndexDocument(document.DocumentId);
        }

        private static SearchResults Search(Action<SearchCriteria> set)
        {
            var criteria = new SearchCriteria { SearchText = "", SortOrder = "Ascending", PageNumber = 1, PageSize = 10 };
            set(criteria);
            return AdvanceSearch.Search(criteria);
        }

        [Fact]
        public void WordsOfPdfAndTextFilesAreFoundAndTheTypeFilterMatchesAnyCase()
        {
            Assert.Equal(new[] { store.Pdf.ID }, Search(c => c.SearchText = "zebra").FilteredDocuments);
            Assert.Equal(new[] { store.Text.ID }, Search(c => c.SearchText = "giraffe").FilteredDocuments);
            Assert.Equal(new[] { store.Pdf.ID }, Search(c => c.DocumentFilter = "PDF").FilteredDocuments);
            Assert.Equal(new[] { store.Picture.ID }, Search(c => c.SearchText = "Taxes").FilteredDocuments);
        }

        [Fact]
        public void LabelAndGroupSelectionsNarrowTheHitsAndLabelsAreCounted()
        {
            var all = Search(c => { });
            Assert.Equal(3, all.FilteredNumberOfDocuments);
            Assert.Equal(new Dictionary<Guid, int> { { store.Taxes.ID, 1 }, { store.Receipts.ID, 1 } }, all.WeightedLabels);

            var tagged = Search(c => { c.SearchLabelIDs.Add(store.Taxes.ID); c.SearchLabelIDs.Add(store.Receipts.ID); });
            Assert.Equal(new[] { store.Picture.ID }, tagged.FilteredDocuments);
            Assert.Equal(new[] { store.Picture.ID }, Search(c => c.SearchCategoryIDs.Add(store.Finance.ID)).FilteredDocuments);
        }

        [Fact]
        public void UntaggedShowsOnlyDocumentsWithoutLabels()
        {
            var untagged = Search(c => { c.ShowOnlyUntagged = true; c.SearchLabelIDs.Add(store.Taxes.ID); });
            Assert.Equal(new[] { store.Pdf.ID, store.Text.ID }, untagged.FilteredDocuments);
        }

        [Fact]
        public void DateRangeIncludesBothEndsAndMayBeOpen()
        {
            var march = Search(c => { c.DateFilter = "CREATED"; c.FromDate = new DateTime(2020, 3, 1); c.ThroughDate = new DateTime(2020, 3, 15); });
            Assert.Equal(new[] { store.Text.ID }, march.FilteredDocuments);

            var fromMarch = Search(c => { c.DateFilter = "MODIFIED"; c.FromDate = new DateTime(2020, 3, 15); });
            Assert.Equal(new[] { store.Text.ID, store.Picture.ID }, fromMarch.FilteredDocuments);
        }

        [Fact]
        public void PagesFollowTheSortOrder()
        {
            var first = Search(c => { c.SortOrder = "Descending"; c.PageSize = 2; });
            Assert.Equal(new[] { store.Picture.ID, store.Text.ID }, first.FilteredDocuments);
            Assert.Equal(3, first.FilteredNumberOfDocuments);
            Assert.Equal(new[] { store.Pdf.ID }, Search(c => { c.SortOrder = "Descending"; c.PageSize = 2; c.PageNumber = 2; }).FilteredDocuments);
            Assert.Equal(new[] { store.Picture.ID, store.Text.ID, store.Pdf.ID }, Search(c => c.SortOrder = "NameZA").FilteredDocuments);
        }

        [Fact]
        public void SearchOnAStoreNeverIndexedFindsNothing()
        {
            foreach (var file in Directory.GetFiles(AdvanceSearch.IndexDirectory))
                File.Delete(file);
            var result = Search(c => c.SearchText = "zebra");
            Assert.Empty(result.FilteredDocuments);
            Assert.Equal(0, result.FilteredNumberOfDocuments);
        }

        [Fact]
        public void DeletedDocumentLeavesTheIndexAndClearEmptiesIt()
        {
            store.SetDeleted(store.Text, true);
            SearchIndexHelper.IndexDocument(store.Text.DocumentId);
            Assert.Empty(Search(c => c.SearchText = "giraffe").FilteredDocuments);

            AdvanceSearch.DeleteDocumentFromLuceneIndex(store.Pdf.ID);
            Assert.Equal(new[] { store.Picture.ID }, Search(c => { }).FilteredDocuments);

            Assert.True(AdvanceSearch.ClearLuceneIndex());
            Assert.Equal(0, Search(c => { }).FilteredNumberOfDocuments);
        }

        [Fact]
        public void AWriterOfAnotherProgramKeepsItsLockOnTheIndex()
        {
            using (var other = new Lucene.Net.Index.IndexWriter(Lucene.Net.Store.FSDirectory.Open(AdvanceSearch.IndexDirectory), new Lucene.Net.Index.IndexWriterConfig(Lucene.Net.Util.LuceneVersion.LUCENE_48, new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48))))
            {
                Assert.Throws<Lucene.Net.Store.LockObtainFailedException>(() => AdvanceSearch.DeleteDocumentFromLuceneIndex(store.Pdf.ID));
                other.Commit();
            }
            Assert.Equal(3, Search(c => { }).FilteredNumberOfDocuments);
        }
    }
}
