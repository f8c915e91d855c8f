namespace priroRo.Organizer.OP.DAL
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Class Label.
    /// </summary>
    public class Label
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        public Label()
        {
            // Starts both many-to-many collections empty, since lazy loading is off and nothing
            // fills them automatically.
            Documents = new HashSet<Document>();
            Users = new HashSet<User>();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        [Required]
        [StringLength(10)]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the keyword.
        /// </summary>
        /// <value>The keyword.</value>
        [Index]
        [Required]
        [StringLength(100)]
        public string Keyword { get; set; }

        /// <summary>
        /// Gets or sets the label category identifier.
        /// </summary>
        /// <value>The label category identifier.</value>
        [ForeignKey("LabelGroup")]
        public Guid LabelGroupID { get; set; }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>The sort order.</value>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic apply].
        /// </summary>
        /// <value><c>true</c> if [automatic apply]; otherwise, <c>false</c>.</value>
        public bool AutoApply { get; set; }

        /// <summary>
        /// Gets or sets the automatic apply words.
        /// </summary>
        /// <value>The automatic apply words.</value>
        [StringLength(255)]
        public string AutoApplyWords { get; set; }

        /// <summary>
        /// Gets or sets the label category.
        /// </summary>
        /// <value>The label category.</value>
        public virtual LabelGroup LabelGroup { get; set; }

        /// <summary>
        /// Gets or sets the documents.
        /// </summary>
        /// <value>The documents.</value>
        [JsonIgnore]
        public virtual ICollection<Document> Documents { get; set; }

        /// <summary>
        /// Gets or sets the JoinedUsers.
        /// </summary>
        /// <value>The JoinedUsers.</value>
        public virtual ICollection<User> Users { get; set; }
    }
}
