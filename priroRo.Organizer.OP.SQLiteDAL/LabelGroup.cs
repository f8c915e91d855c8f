/*
 * Entity for a named group of labels, keyed by a string mirrored as a Guid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class LabelGroup
    {
        public String LabelGroupId { get; set; }

        [NotMapped]
        public Guid ID
        {
            get
            {
                return Guid.Parse(LabelGroupId);
            }
            set
            {
                LabelGroupId = value.ToString();
            }
        }

        [Required]
        [StringLength(100)]
        public String Name { get; set; }

        /// <summary>
        /// Hidden from JSON so that a label serialized with its group does not loop back into the
        /// group's labels.
        /// </summary>
        [JsonIgnore]
        public List<Label> Labels { get; set; } = new List<Label>();
    }
}
