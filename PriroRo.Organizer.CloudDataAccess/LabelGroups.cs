/*
 * Reads and writes label groups over HTTP on the labelgroups route, waiting synchronously for each
 * response. Insert, Update and Delete publish their event only after the server reports success,
 * so listeners hear only about changes the server accepted. Insert assigns the ID before posting.
 */
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Logging;
using PostSharp;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Formatting;
using PriroRo.Organizer.Entities;
using System;
using System.Net.Http;
using static PriroRo.Organizer.IDataAccess.Events;

namespace PriroRo.Organizer.CloudDataAccess
{
    /// <summary>
    /// Remote store for label groups. Every call blocks on the HTTP task with .Result, so a failed
    /// request surfaces as an AggregateException. The reads are cached and the writes invalidate.
    /// </summary>
    public class LabelGroups : ILabelGroups
    {
        [LogFilter]
        [Cacheable]
        public List<LabelGroup> GetAll()
        {
            var response = ServiceReference.Client.GetAsync("labelgroups").Result;
            response.EnsureSuccessStatusCode();

            // A non-success status has already thrown above, so only a successful body is read and
            // copied into a list.
            return response.Content.ReadAsAsync<IEnumerable<LabelGroup>>().Result.ToList();
        }

        [LogFilter]
        [Cacheable]
        public LabelGroup Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("labelgroups/" + id).Result;
            // A missing group returns null instead of throwing. Any other non-success status falls
            // through to the ApplicationException.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            if (response.IsSuccessStatusCode)
                return response.Content.ReadAsAsync<LabelGroup>().Result;

            throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
        }

        [LogFilter]
        [TriggerInvalidation]
        public void Delete(LabelGroup labelGroup)
        {
            ServiceReference.Client.DeleteAsync("labelgroups/" + labelGroup.ID).Result.EnsureSuccessStatusCode();
            // A failed delete throws at EnsureSuccessStatusCode, so no deleted event is raised.
            EventAggregator.GetEvent<LabelGroupDeletedEvent>().Publish(labelGroup);
        }

        [LogFilter]
        [TriggerInvalidation]
        public void Insert(LabelGroup labelGroup)
        {
            // A new Guid replaces any ID the caller set, and the caller's object keeps it
            // afterwards.
            labelGroup.ID = Guid.NewGuid();
            ServiceReference.Client.PostAsJsonAsync("labelgroups", labelGroup).Result.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<LabelGroupAddedEvent>().Publish(labelGroup);
        }

        [LogFilter]
        [TriggerInvalidation]
        public void Update(LabelGroup labelGroup)
        {
            ServiceReference.Client.PutAsJsonAsync("labelgroups/" + labelGroup.ID, labelGroup).Result.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<LabelGroupUpdatedEvent>().Publish(labelGroup);
        }
    }
}
