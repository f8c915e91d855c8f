/*
 * Creates, reads, updates, deletes, labels and searches documents through blocking calls to the
 * remote service. Each write waits for a success status before it publishes its event through the
 * event aggregator, so subscribers hear only of changes the service accepted. A failed status
 * throws, and then no event goes out.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;

namespace PriroRo.Organizer.CloudDataAccess
{
	// ReSharper disable once InconsistentNaming
	public class Documents : IDocuments
    {
        public void Insert(Entities.Document document)
        {
            ServiceReference.Client.PostAsJsonAsync("documents", document).Result.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<DocumentAddedEvent>().Publish(document.ID);
        }

        public void Update(Entities.Document document)
        {
            ServiceReference.Client.PutAsJsonAsync("documents/" + document.ID, document).Result.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(document.ID);
        }

		/// <summary>
		/// Every search, filter and paging argument goes in one JSON body whose property names
		/// match the parameter names. Null dates and empty sets are sent as they are, and the
		/// server's paged result is returned as deserialized.
		/// </summary>
		public SortAndFilterReturnValue SortAndFilter(string searchText,
            string sortOrder, HashSet<Guid> searchCategoryIDs,
            HashSet<Guid> searchLabelIDs, bool showOnlyUntagged,
            string documentFilter, int pageNumber, int pageSize,
            string dateFilter, DateTime? fromDate, DateTime? throughDate)
        {
            var response = ServiceReference.Client.PostAsJsonAsync("documents/getsortedandfiltereddocuments",
				new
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
				}).Result;
			response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<SortAndFilterReturnValue>().Result;
        }

        public Entities.Document Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("documents/" + id).Result;
            // A 404 returns null, so a missing document is not treated as an error.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<Entities.Document>().Result;
            }
            // Any other failure throws ApplicationException with the status code and reason
            // phrase, not the HttpRequestException the other methods raise.
            throw new ApplicationException(String.Format("Error: {0} : {1}", response.StatusCode, response.ReasonPhrase));
        }

        public void Delete(Entities.Document document)
        {
            ServiceReference.Client.DeleteAsync("documents/" + document.ID).Result.EnsureSuccessStatusCode();
            // Unlike insert and update, this event carries the whole document object rather than
            // only its ID.
            EventAggregator.GetEvent<DocumentDeletedEvent>().Publish(document);
        }

        public void AddLabel(Guid documentId, Guid labelId)
        {
            // The label ID is part of the URL, and the empty anonymous object only supplies a JSON
            // body for the POST.
            var response = ServiceReference.Client.PostAsJsonAsync("documents/" + documentId + "/addlabel/" + labelId, new { }).Result;
            response.EnsureSuccessStatusCode();
			// Adding a label raises the same event as Update, so listeners treat it as a change to
			// the document.
			EventAggregator.GetEvent<DocumentUpdatedEvent>().Publish(documentId);
        }
    }
}
