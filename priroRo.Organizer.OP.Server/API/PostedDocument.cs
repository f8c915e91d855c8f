/*
 * Holds a document as it is posted to the API: its identifiers, names, dates, thumbnail bytes,
 * comments, deletion state, attached labels and version records.
 */
using priroRo.Organizer.OP.SQLiteDAL;
using System;
using System.Collections.Generic;

namespace priroRo.Organizer.OP.Server.API
{
    class PostedDocument
    {
        public string ID { get; set; }
        public string FileName { get; set; }
        public DateTime DateImported { get; set; }
        public byte[] Thumbnail { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Starts as an empty list, so a document built without labels has no null list.
        /// </summary>
        public List<PostedLabel> Labels { get; set; } = new List<PostedLabel>();
        public string Name { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public string PriroRoID { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTime? DateDeleted { get; set; }
        public virtual ICollection<DocumentVersion> DocumentVersions { get; set; }
    }
}
