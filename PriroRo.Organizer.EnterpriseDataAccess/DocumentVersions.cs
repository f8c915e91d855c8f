/*
 * Lists, checks and switches document versions over the web service through
 * ServiceReference.Client. Each call blocks on Result and throws HttpRequestException when the
 * status is not a success.
 */
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using DocumentVersion = PriroRo.Organizer.IDataAccess.DocumentVersion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace PriroRo.Organizer.EnterpriseDataAccess
{ 
    public class DocumentVersions : IDocumentVersions
    {
        public List<DocumentVersion> Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("api/documentversions/get/" + id.ToString()).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<IEnumerable<DocumentVersion>>().Result.ToList();
        }

        public bool IsEnabled()
        {
            var response = ServiceReference.Client.GetAsync("api/documentversions/isenabled").Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<bool>().Result;
        }

        /// <summary>
        /// Posts { id, version } as JSON; unlike the Documents methods, no event is published
        /// afterwards.
        /// </summary>
        public void MakeCurrent(Guid id, int version)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/documentversions/makecurrent",
                new { id, version }).Result;
            response.EnsureSuccessStatusCode();
        }
    }
}
