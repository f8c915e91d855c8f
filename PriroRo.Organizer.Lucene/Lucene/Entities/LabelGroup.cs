/*
 * Holds a label group; the Name can be searched and the ID acts as a facet.
 */
using System;

namespace PriroRo.Organizer.Lucene.Entities
{
    public class LabelGroup
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
