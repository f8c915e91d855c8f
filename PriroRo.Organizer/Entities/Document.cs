/*
 * Holds a stored document's metadata, thumbnail bytes and its links to versions and labels; the
 * constructor starts both link collections as empty hash sets, so a new instance can be added to
 * without null checks.
 */
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.Entities
{
    public class Document
    {
        public Document()
        {
            DocumentVersions = new HashSet<DocumentVersion>();
            Labels = new HashSet<Label>();
        }
        public Guid ID { get; set; }
        public String FileName { get; set; }
        public DateTime DateImported { get; set; }
        public Byte[] Thumbnail { get; set; }
        public string Comments { get; set; }
        public string Name { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public string PriroRoID { get; set; }

        /// <summary>
        /// Each Label in turn keeps a Documents collection, so the two classes point at each other.
        /// </summary>
        public virtual ICollection<DocumentVersion> DocumentVersions { get; set; }
        public virtual ICollection<Label> Labels { get; set; }
    }
}
