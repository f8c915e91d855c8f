/*
 * Entity recording one version of a document: who created it, when, its file name and notes.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class DocumentVersion
    {
        public String DocumentId { get; set; }

        /// <summary>
        /// The caller sets this number; the database does not generate it. With DocumentId it forms
        /// the key, so each number can occur only once per document.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Version { get; set; }

        [Required]
        public DateTime CreatedOn { get; set; }

        [Required]
        [StringLength(50)]
        public String CreatedBy { get; set; }

        [Required]
        [StringLength(50)]
        public String FileName { get; set; }

        public String Notes { get; set; }

        [JsonIgnore]
        public Document Document { get; set; }
    }
}
