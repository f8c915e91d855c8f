using System;
using System.Collections.Generic;
using System.Linq;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Entities;
using System.Net;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.CloudDataAccess
{
    public class LabelGroups : ILabelGroups
    {
        #region ILabelGroups Members
        /// <summary>
        /// The whole list comes from one request, and any non-success status throws
        /// HttpRequestException.
        /// </summary>
        [Cacheable]
        public List<LabelGroup> GetAll()
        {
            var client = ServiceReference.Client;
            var response = client.GetAsync("labelgroups").Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<IEnumerable<LabelGroup>>().Result.ToList();
        }

        [Cacheable]
        public LabelGroup Get(Guid id)
        {
            var client = ServiceReference.Client;
            var response = client.GetAsync("labelgroups/" + id.ToString()).Result;
            // A missing group returns null; callers must check for it instead of catching an
            // exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            if (response.IsSuccessStatusCode)
            {
                var l = response.Content.ReadAsAsync<LabelGroup>().Result;
                return l;
            }
            else
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
        }

        /// <summary>
        /// The event is published only after EnsureSuccessStatusCode passes, so subscribers see
        /// only deletions the service accepted.
        /// </summary>
        [TriggerInvalidation]
        public void Delete(LabelGroup labelGroup)
        {
            var client = ServiceReference.Client;
            var response = client.DeleteAsync("labelgroups/" + labelGroup.ID);
            response.Result.EnsureSuccessStatusCode();
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelGroupDeletedEvent>().Publish(labelGroup);
        }

        [TriggerInvalidation]
        public void Insert(LabelGroup labelGroup)
        {
            // A fresh Guid is always assigned here, overwriting any ID the caller set, and the
            // caller's object carries it afterward.
            labelGroup.ID = Guid.NewGuid();
            var client = ServiceReference.Client;
            var response = client.PostAsJsonAsync("labelgroups", labelGroup);
            response.Result.EnsureSuccessStatusCode();
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelGroupAddedEvent>().Publish(labelGroup);
        }

        [TriggerInvalidation]
        public void Update(LabelGroup labelGroup)
        {
            var client = ServiceReference.Client;
            // The address and the body both use labelGroup.ID, so changing the ID between calls
            // points the update at a different group.
            var response = client.PutAsJsonAsync("labelgroups/" + labelGroup.ID, labelGroup);
            response.Result.EnsureSuccessStatusCode();
            PriroRo.Organizer.IDataAccess.Events.EventAggregator.GetEvent<LabelGroupUpdatedEvent>().Publish(labelGroup);
        }

        #endregion
    }
}
