/*
 * Declares a WCF service contract that lists audit log entries for a GUID and reports whether
 * audit logging is enabled.
 */
using System.ServiceModel;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Callers can check IsEnabled before requesting entries.
    /// </summary>
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IAuditLogs
    {
        /// <summary>
        /// Exposed on the wire as GetAuditLogs rather than Get.
        /// </summary>
        [OperationContract(Name = "GetAuditLogs")]
        List<AuditLog> Get(Guid id);
        [OperationContract(Name = "IsAuditLogEnabled")]
        bool IsEnabled();
    }
}
