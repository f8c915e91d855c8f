/*
 * Lists, fetches, adds, changes and removes label groups through the server's label-group
 * endpoints, then publishes a matching event carrying the label group itself. Because the EasyHttp
 * client throws on error statuses, an event is published only after its request succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;
using EasyHttp.Http;
using EasyHttp.Infrastructure;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class LabelGroups : ILabelGroups
    {
        public List<LabelGroup> GetAll()
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/labelgroups/").Deserialize<List<LabelGroup>>();
        }

        public LabelGroup Get(Guid id)
        {
            try
            {
                return ServiceReference.EasyHttpClient.Get("/api/v1/labelgroups/", new {id}).Deserialize<LabelGroup>();
            }
            catch (HttpException e)
            {
                // An unknown id yields null; other HTTP errors propagate.
                if (e.StatusCode == HttpStatusCode.NotFound)
                    return null;
                throw;
            }
        }

        public void Delete(LabelGroup labelGroup)
        {
            // Unlike document deletion, a 404 here throws and no event is published.
            ServiceReference.EasyHttpClient.Delete("/api/v1/labelgroups/", new { id = labelGroup.ID });
            EventAggregator.GetEvent<LabelGroupDeletedEvent>().Publish(labelGroup);
        }

        public void Insert(LabelGroup labelGroup)
        {
            ServiceReference.EasyHttpClient.Post("/api/v1/labelgroups/", labelGroup, "application/json");
            EventAggregator.GetEvent<LabelGroupAddedEvent>().Publish(labelGroup);
        }

        public void Update(LabelGroup labelGroup)
        {
            // The group is sent as the JSON body and its ID is added to the URL.
            ServiceReference.EasyHttpClient.Put("/api/v1/labelgroups/", labelGroup, "application/json", new { id = labelGroup.ID });
            EventAggregator.GetEvent<LabelGroupUpdatedEvent>().Publish(labelGroup);
        }

    }
}
