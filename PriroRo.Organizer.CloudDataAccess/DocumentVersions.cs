/*
 * Lists a document's stored versions, reports whether versioning is enabled, and makes a chosen
 * version current. Each method makes one blocking call to the remote service and throws when the
 * status is not a success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using DocumentVersion = PriroRo.Organizer.IDataAccess.DocumentVersion;

namespace PriroRo.Organizer.CloudDataAccess
{
	// ReSharper disable once InconsistentNaming
	public class DocumentVersions : IDocumentVersions
	{
		public List<DocumentVersion> Get(Guid id)
		{
			var response = ServiceReference.Client.GetAsync("documentversions/" + id).Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsAsync<IEnumerable<DocumentVersion>>().Result.ToList();
		}

		public bool IsEnabled()
		{
			var response = ServiceReference.Client.GetAsync("documentversions/isenabled").Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsAsync<bool>().Result;
		}

		public void MakeCurrent(Guid id, int version)
		{
			// The body is a JSON object with properties id and version. Unlike the edits in
			// Documents, no event is published here.
			ServiceReference.Client.PostAsJsonAsync("documentversions/makecurrent", new { id, version }).Result.EnsureSuccessStatusCode();
		}
	}
}
