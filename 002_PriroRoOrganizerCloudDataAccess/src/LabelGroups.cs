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
    /// request surfaces as an AggregateException.
    /// </summary>
    public class LabelGroups : ILabelGroups
    {
        [LogFilter]
        public List<LabelGroup> GetAll()
        {
            var response = ServiceReference.Client.GetAsync("labelgroups").Result;
            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<IEnumerable<LabelGroup>>().Result.ToList();
        }

        [LogFilter]
        public LabelGroup Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("labelgroups/" + id).Result as HttpResponseMessage;
            // A missing group is not an error here: 404 yields null, other failures throw.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;
            if (response.IsSuccessStatusCode)
                return response.Content.ReadAsAsync<LabelGroup>().Result;

            throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
        }

        [LogFilter]
        public void Delete(LabelGroup labelGroup)
        {
            ServiceReference.Client.DeleteAsync("labelgroups/" + labelGroup.ID).Result.EnsureSuccessStatusCode();
            // Publish only after the service confirmed the change, so views never refresh for a
            // failed delete.
            EventAggregator.GetEvent<LabelGroupDeletedEvent>().Publish(labelGroup);
        }

        [LogFilter]
        public void Insert(LabelGroup labelGroup)
        {
            ServiceReference.Client.PostAsJsonAsync("labelgroups", labelGroup).Result.EnsureSuccessStatusCode();
            // The event carries the caller's object, not the service's reply, so it holds no
            // values the service assigned.
            EventAggregator.GetEvent<LabelGroupAddedEvent>().Publish(labelGroup);
        }

        [LogFilter]
        public void Update(LabelGroup labelGroup)
        {
            ServiceReference.Client.PutAsJsonAsync("labelgroups/" + labelGroup.ID, labelGroup).Result.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<LabelGroupUpdatedEvent>().Publish(labelGroup);
        }
    }
}
