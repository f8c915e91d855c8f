namespace priroRo.Organizer.OP.DAL
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;


    /// <summary>
    /// Class LabelGroup.
    /// </summary>
    public class LabelGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelGroup"/> class.
        /// </summary>
        public LabelGroup()
        {
            // Starts the collection empty so labels can be added to a new group without a null
            // check.
            Labels = new HashSet<Label>();
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        /// <value>The labels.</value>
        [JsonIgnore]
        public virtual ICollection<Label> Labels { get; set; }
    }
}
