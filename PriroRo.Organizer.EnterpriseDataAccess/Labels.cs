/*
 * Works like LabelGroups, but for labels: it reads one label or all of them and inserts, updates
 * or deletes them through ServiceReference.Client. The added, updated and deleted events carry the
 * full Label. They are published only after EnsureSuccessStatusCode has passed, so a failed
 * request throws before anyone is notified.
 */
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public class Labels : ILabels
    {
        public Label Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("api/labels/get/" + id.ToString()).Result;
            // An unknown ID gives 404 and so null; other failures throw ApplicationException.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<Label>().Result;
            }
            else
            {
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
            }
        }

        public List<Label> GetAll()
        {

            // There is no paging: every label comes back in one response.
            var response = ServiceReference.Client.GetAsync("api/labels/getall").Result;

            response.EnsureSuccessStatusCode();

            var labels = response.Content.ReadAsAsync<IEnumerable<Label>>().Result;

            return labels.ToList();
        }

        public void Delete(Label label)
        {
            // Only label.ID is used in the request; the rest of the object is just passed on to
            // subscribers.
            var response = ServiceReference.Client.DeleteAsync("api/labels/delete/" + label.ID).Result;
            response.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<LabelDeletedEvent>().Publish(label);
        }

        public void Insert(Label label)
        {
            var response = ServiceReference.Client.PostAsJsonAsync("api/labels/insert/", label).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<LabelAddedEvent>().Publish(label);
        }

        public void Update(Label label)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/labels/update/" + label.ID, label).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<LabelUpdatedEvent>().Publish(label);
        }
    }
}
