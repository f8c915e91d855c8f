/*
 * Entity for one stored document: a string key mirrored as a Guid, file name, import and update
 * dates, links to labels, and versions. Thumbnail bytes have no column. The context writes them to
 * a file named from FileName when saving, and DocumentExtensions reads them back after loading.
 */
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing.Imaging;
using System.Linq;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class Document
    {
        /// <summary>
        /// Appended to FileName to name the thumbnail file, so "scan.pdf" gives "scan.pdf.thumb".
        /// </summary>
        public const String THUMBNAILEXT = ".thumb";
        
        public String DocumentId { get; set; }

        [NotMapped]
        public Guid ID
        {
            // Reading throws if DocumentId is null or not a valid Guid string.
            get
            {
                return Guid.Parse(DocumentId);
            }
            set
            {
                // Stores the Guid in its default hyphenated text form.
                DocumentId = value.ToString();
            }
        }

        [Required]
        [StringLength(50)]
        public String FileName { get; set; }

        [Required]
        public DateTime DateImported { get; set; }
        
        /// <summary>
        /// Only filled by AddDocumentThumbnail or by the caller, because it is never read from the
        /// database.
        /// </summary>
        [NotMapped]
        public Byte[] Thumbnail { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string ThumbnailFileName
        {
            get
            {
                return FileName + THUMBNAILEXT;
            }
        }

        public String Comments { get; set; }

        [StringLength(100)]
        public String Name { get; set; }

        [Required]
        public DateTime DateLastUpdated { get; set; }

        [Required]
        [StringLength(12)]
        public String PriroRoID { get; set; }

        /// <summary>
        /// Built from DocumentLabels, so it is empty unless the links were loaded. Entries are null
        /// unless Label was included too. Setting it (labels posted with a document) links the
        /// document to those labels by their IDs.
        /// </summary>
        [NotMapped]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<Label> Labels
        {
            get
            {
                return DocumentLabels.Select(l => l.Label).ToList();
            }
            set
            {
                DocumentLabels = value.Select(l => new DocumentLabels { Document = this, LabelId = l.LabelId }).ToList();
            }
        }

        public Boolean? IsDeleted { get; set; }
        public DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Join rows behind Labels. Replacing Labels replaces this whole list, so links not in the
        /// new set are dropped from it.
        /// </summary>
        [JsonIgnore]
        public List<DocumentLabels> DocumentLabels { get; set; } = new List<DocumentLabels>();

        /// <summary>
        /// Version rows are keyed by DocumentId and Version, and are left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public List<DocumentVersion> DocumentVersions { get; set; } = new List<DocumentVersion>();

    }
}
