namespace priroRo.Organizer.OP.DAL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;

    using Newtonsoft.Json;

    /// <summary>
    /// Class Document.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Starts both navigation collections empty so callers can add to them without null checks,
        /// since lazy loading is off and nothing fills them automatically.
        /// </summary>
        public Document()
        {
            DocumentVersions = new HashSet<DocumentVersion>();
            Labels = new HashSet<Label>();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        [Index(IsUnique = true)]
        [Required]
        [StringLength(50)]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the date imported.
        /// </summary>
        /// <value>The date imported.</value>
        [Index]
        [Required]
        public DateTime DateImported { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail.
        /// </summary>
        /// <value>The thumbnail.</value>
        [Column(TypeName = "image")]
        [Required]
        public byte[] Thumbnail { get; set; }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>The comments.</value>
        [Column(TypeName = "ntext")]
        public string Comments { get; set; }
    

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Index]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the date last updated.
        /// </summary>
        /// <value>The date last updated.</value>
        [Index]
        [Required]
        public DateTime DateLastUpdated { get; set; }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        /// <value>The document number.</value>
        [Index]
        [Required]
        [StringLength(12)]
        public string PriroRoID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value><c>null</c> if [is deleted] contains no value, <c>true</c> if [is deleted]; otherwise, <c>false</c>.</value>
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the date deleted.
        /// </summary>
        /// <value>The date deleted.</value>
        public DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Gets or sets the document versions.
        /// </summary>
        /// <value>The document versions.</value>
        [JsonIgnore]
        public virtual ICollection<DocumentVersion> DocumentVersions { get; set; }

        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public virtual ICollection<Label> Labels { get; set; }
    }

    /// <summary>
    /// Class DocumentVersion.
    /// </summary>
    public class DocumentVersion
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [Key]
        [Column(Order = 0)]
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>The created on.</value>
        [Required]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        [Required]
        [StringLength(50)]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        [Required]
        [StringLength(50)]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>The notes.</value>
        [Column(TypeName = "ntext")]
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value>The document.</value>
        [JsonIgnore]
        public virtual Document Document { get; set; }
    }
}
