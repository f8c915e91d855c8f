/*
 * Lists a document's stored versions, asks whether versioning is enabled and promotes a chosen
 * version to current, each through one request to the server's document-version endpoints. The
 * cached subclass keeps only the enabled flag; version lists and promotions always go to the
 * server.
 */
using System;
using System.Collections.Generic;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using static PriroRo.Organizer.IDataAccess.Events;
using LazyCache;
using DocumentVersion = PriroRo.Organizer.IDataAccess.DocumentVersion;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class DocumentVersions : IDocumentVersions
    {
        public List<DocumentVersion> Get(Guid id)
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/documentversions/", new { id }).Deserialize<List<DocumentVersion>>();
        }

        public virtual bool IsEnabled()
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/documentversions/isenabled").Deserialize<bool>();
        }

        public void MakeCurrent(Guid id, int version)
        {
            // The id and version number go into the URL rather than the body, which is an empty
            // JSON object.
            ServiceReference.EasyHttpClient.Post("/api/v1/documentversions/makecurrent/", new {}, "application/json", new {id, version});
        }
    }

    public class DocumentVersionsWithCache : DocumentVersions
    {
        IAppCache cache = new CachingService();

        public override bool IsEnabled()
        {
            return cache.GetOrAdd("IDocumentVersions-IsEnabled", () => base.IsEnabled());
        }
    }
}
