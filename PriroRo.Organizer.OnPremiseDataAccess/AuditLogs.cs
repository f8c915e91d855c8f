/*
 * Reads a record's audit trail and whether auditing is on from the server's audit-log endpoints.
 * The cached subclass remembers the on/off answer, so repeated checks skip the request.
 */
using System;
using System.Collections.Generic;
using EasyHttp.Infrastructure;
using Newtonsoft.Json;
using PriroRo.Organizer.IDataAccess;
using LazyCache;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class AuditLogs : IAuditLogs
    {
        public List<AuditLog> Get(Guid id)
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/auditlogs/", new { id }).Deserialize<List<AuditLog>>();
        }

        public virtual bool IsEnabled()
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/auditlogs/isenabled").Deserialize<bool>();
        }
    }

    public class AuditLogsWithCache : AuditLogs
    {
        IAppCache cache = new CachingService();

        public override bool IsEnabled()
        {
            // The first answer, false included, is stored under a fixed key, and later calls
            // return it without asking the server.
            return cache.GetOrAdd("IAuditLogs-IsEnabled", () => base.IsEnabled());
        }
    }
}
