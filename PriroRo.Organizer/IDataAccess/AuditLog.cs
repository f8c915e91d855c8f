/*
 * Record of one audit entry: a 64-bit ID, time, user, action text and a flag for whether details
 * exist.
 */
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class AuditLog
    {
        public Int64 ID { get; set; }
        public DateTime Time { get; set; }
        public string Username { get; set; }
        public string Action { get; set; }
        public bool HasDetails { get; set; }
    }
}
