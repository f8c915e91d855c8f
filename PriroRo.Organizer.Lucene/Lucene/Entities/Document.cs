/*
 * Holds the document record that the indexer turns into one Lucene entry. IsDeleted set to true
 * makes indexing remove the entry instead of adding it. Labels start empty, which leads to the
 * untagged marker.
 */
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.Lucene.Entities
{
    public class Document
    {       
        public Document()
        {
            this.Labels = new HashSet<Label>();
        }

        public Guid ID { get; set; }
        public string FileName { get; set; }
        public string Name { get; set; }
        public string PriroRoID { get; set; }
        public string Comments { get; set; }
        public DateTime DateImported { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public bool? IsDeleted { get; set; }

        public virtual ICollection<Label> Labels { get; set; }
    }
}
