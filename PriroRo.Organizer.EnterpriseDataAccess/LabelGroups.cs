/*
 * Loads, creates, changes and deletes label groups on the web service through
 * ServiceReference.Client. Each write publishes its LabelGroup event on EventAggregator only after
 * the server has confirmed success. Unlike Documents, the events carry the whole LabelGroup object
 * rather than just its ID.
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
    public class LabelGroups : ILabelGroups
    {

        public List<LabelGroup> GetAll()
        {

            var response = ServiceReference.Client.GetAsync("api/labelgroups/getall").Result;

            response.EnsureSuccessStatusCode();

            // The body is read as a sequence and copied into a new List, so callers can change the
            // list without touching anything else.
            var labelGroups = response.Content.ReadAsAsync<IEnumerable<LabelGroup>>().Result;

            return labelGroups.ToList();
        }

        public LabelGroup Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("api/labelgroups/get/" + id.ToString()).Result;
            // 404 means there is no such group and yields null. Any other non-success status
            // throws ApplicationException with the code and reason phrase, not the
            // HttpRequestException that EnsureSuccessStatusCode raises elsewhere.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (response.IsSuccessStatusCode)
            {
                return response.Content.ReadAsAsync<LabelGroup>().Result;
            }
            else
            {
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
            }
        }

        public void Delete(LabelGroup labelGroup)
        {
            var response = ServiceReference.Client.DeleteAsync("api/labelgroups/delete/" + labelGroup.ID).Result;
            response.EnsureSuccessStatusCode();
            EventAggregator.GetEvent<LabelGroupDeletedEvent>().Publish(labelGroup);
        }

        public void Insert(LabelGroup labelGroup)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/labelgroups/insert/", labelGroup).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<LabelGroupAddedEvent>().Publish(labelGroup);
        }

        public void Update(LabelGroup labelGroup)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/labelgroups/update/" + labelGroup.ID, labelGroup).Result;
            response.EnsureSuccessStatusCode();

            EventAggregator.GetEvent<LabelGroupUpdatedEvent>().Publish(labelGroup);
        }
    }
}
