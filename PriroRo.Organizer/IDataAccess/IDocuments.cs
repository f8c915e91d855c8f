/*
 * WCF contract for documents: insert, update, fetch by Guid, delete, attach a label by both IDs,
 * and a paged sort-and-filter query. Each operation has an explicit wire name, so renaming a C#
 * method leaves the contract unchanged.
 */
using System.ServiceModel;
using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IDocuments
    {
        [OperationContract(Name = "InsertDocument")]
        void Insert(Document document);
        [OperationContract(Name = "UpdateDocument")]
        void Update(Document document);
        /// <summary>
        /// Takes text, category, label, untagged, document and date filters plus pageNumber and
        /// pageSize; the result carries matching documents, two counts and weighted labels.
        /// </summary>
        [OperationContract(Name = "SortAndFilter")]
        SortAndFilterReturnValue SortAndFilter(string searchText, string sortOrder, HashSet<Guid> searchCategoryIDs, HashSet<Guid> searchLabelIDs, bool showOnlyUntagged, string documentFilter, int pageNumber, int pageSize, string dateFilter, DateTime? fromDate, DateTime? throughDate);
        [OperationContract(Name = "GetDocument")]
        Document Get(Guid id);
        [OperationContract(Name = "DeleteDocument")]
        void Delete(Document document);
        [OperationContract(Name = "AddLabel")]
        void AddLabel(Guid documentId, Guid labelId);
    }
}
