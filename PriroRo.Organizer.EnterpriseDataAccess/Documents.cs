/*
 * Creates, reads, updates, deletes, labels and searches documents on the web service through
 * ServiceReference.Client, blocking on each request. Each method that changes data publishes an
 * event on EventAggregator only after EnsureSuccessStatusCode has passed, so a failed request
 * throws before any subscriber hears of it. Insert, Update and AddLabel publish the document ID,
 * while Delete publishes the whole document.
 */
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public class Documents : IDocuments
    {

        public void Insert(Document document)
        {
         
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/documents/insert/", document).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<DocumentAddedEvent>().Publish(document.ID);
        }

        public void Update(Document document)
        {
  
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/documents/update/" + document.ID, document).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(document.ID);
        }

        public SortAndFilterReturnValue SortAndFilter(string searchText, string sortOrder, HashSet<Guid> searchCategoryIDs,
            HashSet<Guid> searchLabelIDs, bool showOnlyUntagged, string documentFilter, int pageNumber, int pageSize,
            string dateFilter, DateTime? fromDate, DateTime? throughDate)
        {
            // All eleven filter and paging arguments travel in one anonymous JSON object whose
            // property names are the parameter names, so renaming a parameter changes the request
            // body.
            var response = ServiceReference.Client.PostAsJsonAsync("api/documents/getsortedandfiltereddocuments", new { searchText, sortOrder, searchCategoryIDs, searchLabelIDs,
                showOnlyUntagged, documentFilter, pageNumber, pageSize, dateFilter, fromDate, throughDate }).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<SortAndFilterReturnValue>().Result;
        }

        public Document Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("api/documents/get/" + id.ToString()).Result;
            // A missing document comes back as 404 and is mapped to null, so callers must check
            // for null rather than catch an exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<Document>().Result;
            }
            else
            {
                // Other failures raise ApplicationException built from the status and reason
                // phrase, e.g. "Error: InternalServerError : Internal Server Error", instead of
                // the HttpRequestException the other methods throw.
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
            }
        }


        public void Delete(Document document)
        {
            var response = ServiceReference.Client.DeleteAsync("api/documents/delete/" + document.ID).Result;
            response.EnsureSuccessStatusCode();
            // The Document object itself is published, so subscribers still have its data after
            // the server has removed it.
            EventAggregator.GetEvent<DocumentDeletedEvent>().Publish(document);
        }

        public void AddLabel(Guid documentId, Guid labelId)
        {
            var response = ServiceReference.Client.PostAsJsonAsync("api/documents/addlabel",
                new { documentId, labelId }).Result;
            response.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(documentId);
        }
    }
}
