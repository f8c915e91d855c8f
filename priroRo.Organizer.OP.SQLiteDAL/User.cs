/*
 * Entity for a login account that also serves as a Nancy user identity, with permissions, an
 * administrator flag and links to labels.
 */
using priroRo.Organizer.OP.Common;
using Nancy.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class User: IUserIdentity
    {
        [NotMapped]
        public const String ADMINISTRATOR = "Administrator";

        /// <summary>
        /// The username is the primary key, and UserLabels refers to users by it.
        /// </summary>
        [Key]
        [StringLength(50)]
        public String Username { get; set; }
        [Required]
        [StringLength(50)]
        public String Password { get; set; }
        public Permission Permissions { get; set; }
        public Boolean? IsAdministrator { get; set; }

        [NotMapped]
        public IEnumerable<string> Claims
        {
            get
            {
                // Only an explicit true grants the Administrator claim; null and false both give
                // an empty claim list.
                if (IsAdministrator == true)
                    return new List<string>() { ADMINISTRATOR };
                else
                    return new List<string>();
            }
        }

        [NotMapped]
        public string UserName { get { return Username; } }

        public List<UserLabels> UserLabels { get; set; } = new List<UserLabels>();
    }
}
