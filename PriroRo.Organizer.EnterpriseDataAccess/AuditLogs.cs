/*
 * Reads the audit log entries for one item from the web service through the shared client held by
 * ServiceReference.
 */
using PriroRo.Organizer.IDataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public class AuditLogs : IAuditLogs
    {
        public List<AuditLog> Get(Guid id)
        {
            var response = ServiceReference.Client.GetAsync("api/auditlogs/get/" + id.ToString()).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<IEnumerable<AuditLog>>().Result.ToList();
        }

        /// <summary>
        /// Returns true locally, with no server call.
        /// </summary>
        public bool IsEnabled()
        {
            return true;
        }
    }
}
