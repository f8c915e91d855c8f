/*
 * Looks up one document by id, along with its labels, and copies it into the search library's own
 * entity types. It then passes the copy to the index for adding or updating. The Hangfire queue
 * attribute sends this background job to a named queue.
 */
using priroRo.Organizer.OP.SQLiteDAL;
using PriroRo.Organizer.Lucene;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Linq;

namespace priroRo.Organizer.OP.Search
{
    public static class SearchIndexHelper
    {
        /// <summary>
        /// Workers must listen on this queue name to pick up indexing jobs.
        /// </summary>
        public const string SEARCH_QUEUE = "search_queue";

        [Queue(SEARCH_QUEUE)]
        public static void IndexDocument(string documentId)
        {
            using (var context = new priroRoOrganizerContext())
            {
                // SingleOrDefault gives null when no row matches and throws if the id matches more
                // than one row.
                var document = context.Documents.AsDocumentAggregate().SingleOrDefault(d => d.DocumentId == documentId);
                // An id with no matching document leaves the index unchanged.
                if(document != null)
                {
                    AdvanceSearch.AddUpdateFileToLuceneIndex(ConvertToIndexableDocument(document));
                }
            }
        }

        private static PriroRo.Organizer.Lucene.Entities.Document ConvertToIndexableDocument(Document document)
        {
            var luceneDocument = new PriroRo.Organizer.Lucene.Entities.Document
            {
                ID = document.ID,
                FileName = document.FileName,
                Name = document.Name,
                PriroRoID = document.PriroRoID,
                Comments = document.Comments,
                DateImported = document.DateImported,
                DateLastUpdated = document.DateLastUpdated,
                IsDeleted = document.IsDeleted
            };

            // Every label must have its LabelGroup loaded, because its ID and Name are read
            // without a null check.
            foreach(Label label in document.Labels)
            {
                var luceneLabel = new PriroRo.Organizer.Lucene.Entities.Label
                {
                    ID = label.ID,
                    Keyword = label.Keyword
                };

                var luceneGroup = new PriroRo.Organizer.Lucene.Entities.LabelGroup
                {
                    ID = label.LabelGroup.ID,
                    Name = label.LabelGroup.Name
                };

                luceneLabel.LabelGroup = luceneGroup;
                luceneDocument.Labels.Add(luceneLabel);
            }

            return luceneDocument;
        }
    }
}
