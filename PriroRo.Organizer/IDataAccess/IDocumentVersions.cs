/*
 * WCF contract to list a document's versions by Guid, ask whether versioning is on, and make a
 * numbered version current; wire names such as GetDocumentVersions differ from the C# method
 * names.
 */
using System.ServiceModel;
using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IDocumentVersions
    {
        [OperationContract(Name = "GetDocumentVersions")]
        List<DocumentVersion> Get(Guid id);
        [OperationContract(Name = "IsVersioningEnabled")]
        bool IsEnabled();
        [OperationContract(Name = "MakeCurrent")]
        void MakeCurrent(Guid id, int version);
    }
}
