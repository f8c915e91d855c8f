/*
 * WCF service contract for keeping a search index: add or remove one document by its Guid,
 * optimize the index, or clear it.
 */
using System;
using System.ServiceModel;

namespace PriroRo.Organizer.IDataAccess
{
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface ISearch
    {
        /// <summary>
        /// These operations are not one-way, so the caller waits for completion and can receive
        /// faults.
        /// </summary>
        [OperationContract]
        void AddSearchIndex(Guid documentId);

        [OperationContract]
        void RemoveSearchIndex(Guid documentId);

        [OperationContract]
        void OptimizeIndex();

        [OperationContract]
        void ClearIndex();
    }
}
