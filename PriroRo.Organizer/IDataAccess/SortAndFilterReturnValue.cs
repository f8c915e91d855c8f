/*
 * Result of a sort-and-filter query: the matching documents, a total and a filtered document
 * count, and labels with weights and counts.
 */
using PriroRo.Organizer.Entities;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    public class SortAndFilterReturnValue
    {
        public List<Document> FilteredDocuments { get; set; }
        public int TotalNumberOfDocuments { get; set; }
        public int FilteredNumberOfDocuments { get; set; }
        public List<WeightedLabel> WeightedLabels { get; set; }
    }
}
