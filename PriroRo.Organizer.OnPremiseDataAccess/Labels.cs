/*
 * Follows the same pattern as label groups for single labels: list, fetch, insert, update and
 * delete against the server's label endpoints, each change followed by a label event carrying the
 * label object. An error from the EasyHttp client stops the method before its event is published.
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
    public class Labels : ILabels
    {
        public List<Label> GetAll()
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/labels/").Deserialize<List<Label>>();
        }

        public Label Get(Guid id)
        {
            try
            {
                return ServiceReference.EasyHttpClient.Get("/api/v1/labels/", new { id }).Deserialize<Label>();
            }
            catch (HttpException e)
            {
                // Not found becomes null so callers can test for a missing label; other statuses
                // are rethrown.
                if (e.StatusCode == HttpStatusCode.NotFound)
                    return null;
                throw;
            }
        }

        public void Delete(Label label)
        {
            ServiceReference.EasyHttpClient.Delete("/api/v1/labels/", new { id = label.ID });
            EventAggregator.GetEvent<LabelDeletedEvent>().Publish(label);
        }

        public void Insert(Label label)
        {
            ServiceReference.EasyHttpClient.Post("/api/v1/labels/", label, "application/json");
            EventAggregator.GetEvent<LabelAddedEvent>().Publish(label);
        }

        public void Update(Label label)
        {
            // The label's ID goes into the URL and the whole label into the JSON body.
            ServiceReference.EasyHttpClient.Put("/api/v1/labels/", label, "application/json", new { id = label.ID });
            EventAggregator.GetEvent<LabelUpdatedEvent>().Publish(label);
        }

    }
}
