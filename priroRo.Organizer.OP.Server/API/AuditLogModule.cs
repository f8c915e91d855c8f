/*
 * Exposes audit-log reads under /api/v1/auditlogs: whether audit logging is switched on, and the
 * entries recorded for one object identity, newest first.
 */
using priroRo.Organizer.OP.Common;
using Humanizer;
using System;
using System.Linq;

namespace priroRo.Organizer.OP.Server.API
{
    public class AuditLogModule : BaseModule
    {
        public AuditLogModule()
            : base("/api/v1/auditlogs")
        {
            Get["/{id}"] = p => GetAuditLogs(p.id);
            Get["/isenabled"] = _ => IsEnabled();
        }

        private bool IsEnabled()
        {
            return Settings.AuditLoggingEnabled;
        }

        private  object GetAuditLogs(string id)
        {
            // ToList runs the filter and sort in the database before the projection, so
            // Action.ToString() runs in memory; an unknown id gives an empty result.
            return DB.Logs
                    .Where(l => l.ObjectIdentity == id)
                    .OrderByDescending(l => l.Time)
                    .ToList()
                    .Select(l => new
                    {
                        Id = l.ID,
                        l.Time,
                        l.Username,
                        Action = l.Action.ToString(),
                        HasDetails = false
                    });
        }
    }
}
