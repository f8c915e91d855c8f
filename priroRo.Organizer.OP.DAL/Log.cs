namespace priroRo.Organizer.OP.DAL
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Class Log.
    /// </summary>
    [Table("Log")]
    public class Log
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        [Required]
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [Required]
        [StringLength(50)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        [Required]
        public ObjectType ObjectType { get; set; }

        /// <summary>
        /// Gets or sets the object identity.
        /// </summary>
        /// <value>The object identity.</value>
        [Required]
        public Guid ObjectIdentity { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        [Required]
        public ActionType Action { get; set; }

        /// <summary>
        /// Gets or sets the object value.
        /// </summary>
        /// <value>The object value.</value>
        [Required]
        [StringLength(100)]
        public string ObjectValue { get; set; }
    }
}
