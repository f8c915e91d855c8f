/*
 * Creates, reads, updates, deletes, labels and pages documents against the server's document
 * endpoints, and after each successful change publishes an event so other parts of the app can
 * react. Insert and Update go through the .NET HttpClient and check the status themselves; the
 * rest use the EasyHttp client, which throws HttpException on error statuses. Subscribers receive
 * only the document ID for adds, updates and label changes, but the whole document on delete.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;
using EasyHttp.Infrastructure;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class Documents : IDocuments
    {
        public void Insert(PriroRo.Organizer.Entities.Document document)
        {
            var response = ServiceReference.MicrosoftHttpClient.PostAsJsonAsync("/api/v1/documents", document).Result;
            // Throws on any non-success status before the event below is raised, so listeners hear
            // only of inserts the server accepted.
            response.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<DocumentAddedEvent>().Publish(document.ID);
        }

        public void Update(PriroRo.Organizer.Entities.Document document)
        {
            var response = ServiceReference.MicrosoftHttpClient.PutAsJsonAsync($"/api/v1/documents/{document.ID}", document).Result;
            response.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(document.ID);
        }

        public SortAndFilterReturnValue SortAndFilter(string searchText, string sortOrder, HashSet<Guid> searchCategoryIDs,
            HashSet<Guid> searchLabelIDs, bool showOnlyUntagged, string documentFilter, int pageNumber, int pageSize,
            string dateFilter, DateTime? fromDate, DateTime? throughDate)
        {
            // All filters, paging values and the date range go in one JSON body; the server does
            // the sorting and filtering and returns a single page.
            return ServiceReference.EasyHttpClient.Post("/api/v1/documents/getsortedandfiltered", new
            {
                searchText,
                sortOrder,
                searchCategoryIDs,
                searchLabelIDs,
                showOnlyUntagged,
                documentFilter,
                pageNumber,
                pageSize,
                dateFilter,
                fromDate,
                throughDate
            },
                "application/json").Deserialize<SortAndFilterReturnValue>();
        }

        public Document Get(Guid id)
        {
            try
            {
                return ServiceReference.EasyHttpClient.Get("/api/v1/documents", new { id }).Deserialize<Document>();
            }
            catch (HttpException e)
            {
                // A missing document yields null instead of an exception; every other HTTP error
                // propagates.
                if (e.StatusCode == HttpStatusCode.NotFound)
                    return null;
                throw;
            }
        }

        public void Delete(Document document)
        {
            try
            {
                ServiceReference.EasyHttpClient.Delete("/api/v1/documents", new { id = document.ID });
            }
            catch (HttpException e)
            {
                // A document that is already gone counts as deleted, so the event below still
                // fires.
                if (e.StatusCode != HttpStatusCode.NotFound)
                    throw;
            }
            EventAggregator.GetEvent<DocumentDeletedEvent>().Publish(document);
        }

        public void AddLabel(Guid documentId, Guid labelId)
        {
            ServiceReference.EasyHttpClient.Post($"/api/v1/documents/{documentId}/addlabel/{labelId}", new { }, "application/json");
            // Adding a label is announced as an update of the document.
            EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(documentId);
        }
    }
}
