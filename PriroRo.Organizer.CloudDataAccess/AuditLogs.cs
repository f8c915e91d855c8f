/*
 * Reads a document's audit log entries and whether audit logging is enabled from the remote
 * service. Each call blocks on the shared HTTP client and throws when the status is not a success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace PriroRo.Organizer.CloudDataAccess
{
	public class AuditLogs : IDataAccess.IAuditLogs
	{
		public List<IDataAccess.AuditLog> Get(Guid id)
		{
			var response = ServiceReference.Client.GetAsync("auditlogs/" + id).Result;
			response.EnsureSuccessStatusCode();
			// The JSON array is copied into a list, so an empty array gives an empty list.
			return response.Content.ReadAsAsync<IEnumerable<IDataAccess.AuditLog>>().Result.ToList();			
		}

		public bool IsEnabled()
		{
			var response = ServiceReference.Client.GetAsync("auditlogs/isenabled").Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsAsync<bool>().Result;
		}
	}
}
