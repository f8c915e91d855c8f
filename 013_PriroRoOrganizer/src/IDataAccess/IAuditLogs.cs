using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Callers can check IsEnabled before requesting entries.
    /// </summary>
    public interface IAuditLogs
    {
        List<AuditLog> Get(Guid id);
        bool IsEnabled();
    }
}
