/*
 * Pairs a label with two integers, Weight and Count, as returned in sort-and-filter results.
 */
using PriroRo.Organizer.Entities;

namespace PriroRo.Organizer.IDataAccess
{
    public class WeightedLabel
    {
        public Label Label { get; set; }
        public int Weight { get; set; }
        public int Count { get; set; }
    }
}
