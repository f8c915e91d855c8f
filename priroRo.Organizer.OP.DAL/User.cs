namespace priroRo.Organizer.OP.DAL
{
    using Nancy.Security;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// The user entity also serves as the Nancy identity, so the rows loaded from the Users table
    /// are used directly for authentication.
    /// </summary>
    public class User : IUserIdentity
    {
        /// <summary>
        /// A const is never mapped by EF, so the attribute has no effect on the schema.
        /// </summary>
        [NotMapped]
        public const string ADMINISTRATOR = "Administrator";

        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            Labels = new HashSet<Label>();
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [Key]
        [StringLength(50)]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [Required]
        [StringLength(50)]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the permissions.
        /// </summary>
        /// <value>The permissions.</value>
        public Permission Permissions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is administrator.
        /// </summary>
        /// <value><c>true</c> if this instance is administrator; otherwise, <c>false</c>.</value>
        public bool? IsAdministrator { get; set; }


        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public virtual ICollection<Label> Labels { get; set; }

        /// <summary>
        /// Gets the claims of this instance.
        /// </summary>
        /// <value>The administrator claim if this instance is administrator; otherwise, no claims.</value>
        [NotMapped]
        public IEnumerable<string> Claims
        {
            get
            {
                // Only an explicit true grants the administrator claim; null counts as false.
                if (IsAdministrator == true)
                {
                    return new List<string> { User.ADMINISTRATOR };
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Implementing Nancy Interface. Same as Username
        /// </summary>
        /// <value>The name of the user.</value>
        [NotMapped]
        public string UserName
        {
            // Nancy expects UserName; this passes through the mapped Username key so no second
            // column is created.
            get { return this.Username; }
        }
    }
}
