/*
 * Reads and writes labels through the remote service's "labels" resource using the shared client
 * from ServiceReference. Get maps a 404 to null and throws on other failures. Each write waits for
 * the reply and throws on a non-success status. Only after that does it publish the matching
 * added, updated or deleted event, so subscribers hear only of changes the service accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Entities;
using System.Net;
using System.Net.Http;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.CloudDataAccess
{
    public class Labels : ILabels
    {
        #region ILabels Members

        [Cacheable]
        public Label Get(Guid id)
        {
            var client = ServiceReference.Client;
            var response = client.GetAsync("labels/" + id.ToString()).Result;
            // Only 404 means absent; statuses such as 401 or 500 reach the exception, which
            // carries the code and reason phrase.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            else if (response.IsSuccessStatusCode)
                return response.Content.ReadAsAsync<Label>().Result;
            else
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
        }

        [Cacheable]
        public List<Label> GetAll()
        {
            var client = ServiceReference.Client;
            var response = client.GetAsync("labels").Result;
            response.EnsureSuccessStatusCode();
            // EnsureSuccessStatusCode above throws on any non-success status, so an empty list
            // here comes only from a successful reply.
            return response.Content.ReadAsAsync<IEnumerable<Label>>().Result.ToList();
        }

        [TriggerInvalidation]
        public void Delete(Label label)
        {
            var client = ServiceReference.Client;
            var response = client.DeleteAsync("labels/" + label.ID);
            response.Result.EnsureSuccessStatusCode();
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelDeletedEvent>().Publish(label);
        }

        [TriggerInvalidation]
        public void Insert(Label label)
        {
            var client = ServiceReference.Client;
            var response = client.PostAsJsonAsync("labels", label);
            response.Result.EnsureSuccessStatusCode();
            // The event carries the same label object that was posted; the response body is never
            // read, so any ID the service assigns is not copied back.
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelAddedEvent>().Publish(label);
        }

        [TriggerInvalidation]
        public void Update(Label label)
        {
            var client = ServiceReference.Client;
            var response = client.PutAsJsonAsync("labels/" + label.ID, label);
            response.Result.EnsureSuccessStatusCode();
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelUpdatedEvent>().Publish(label);
        }
        #endregion
    }
}
