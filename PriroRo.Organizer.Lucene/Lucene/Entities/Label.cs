/*
 * Holds a label; its ID, its keyword and its group's ID and name are all indexed.
 */
using System;

namespace PriroRo.Organizer.Lucene.Entities
{
    public class Label
    {
        public Guid ID { get; set; }
        public string Keyword { get; set; }
        public virtual LabelGroup LabelGroup { get; set; }
    }
}
