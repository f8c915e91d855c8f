/*
 * Describes a keyword label that belongs to one group through both LabelGroupID and the LabelGroup
 * property, and lists its documents, a list the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.Entities
{
    public class Label
    {
        public Label()
        {
            Documents = new HashSet<Document>();
        }
        public Guid ID { get; set; }
        public string Color { get; set; }
        public string Keyword { get; set; }
        public Guid LabelGroupID { get; set; }
        /// <summary>
        /// Nullable, so a label may have no sort position at all.
        /// </summary>
        public int? SortOrder { get; set; }
        public bool AutoApply { get; set; }
        public string AutoApplyWords { get; set; }

        public virtual LabelGroup LabelGroup { get; set; }
        public virtual ICollection<Document> Documents { get; set; }
    }
}
