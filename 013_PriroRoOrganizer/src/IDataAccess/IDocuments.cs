using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    public interface IDocuments
    {
        void Insert(Document document);
        void Update(Document document);
        /// <summary>
        /// pageNumber and pageSize select one page; the total and filtered counts cover every
        /// match, not just that page.
        /// </summary>
        SortAndFilterReturnValue SortAndFilter(string searchText, string sortOrder, HashSet<Guid> searchCategoryIDs, HashSet<Guid> searchLabelIDs, bool showOnlyUntagged, string documentFilter, int pageNumber, int pageSize, string dateFilter, DateTime? fromDate, DateTime? throughDate);
        Document Get(Guid id);
        void Delete(Document document);
        /// <summary>
        /// Links an existing label to an existing document by their IDs.
        /// </summary>
        void AddLabel(Guid documentId, Guid labelId);
    }
}
