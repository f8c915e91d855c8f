/*
 * Entity for a label that documents and users are linked to through join rows. Each label belongs
 * to one label group and has a string key mirrored as a Guid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class Label
    {
        public String LabelId { get; set; }

        [NotMapped]
        public Guid ID
        {
            // Reading throws if LabelId is null or not a valid Guid string.
            get
            {
                return Guid.Parse(LabelId);
            }
            set
            {
                LabelId = value.ToString();
            }
        }

        [Required]
        [StringLength(10)]
        public String Color { get; set; }

        [Required]
        [StringLength(100)]
        public String Keyword { get; set; }

        public Int32? SortOrder { get; set; }

        public Boolean AutoApply { get; set; }

        [StringLength(255)]
        public String AutoApplyWords { get; set; }

        /// <summary>
        /// Required foreign key to the owning group. LabelGroup is filled only when it is included,
        /// as AsLabelAggregate does.
        /// </summary>
        [Required]
        public String LabelGroupId { get; set; }

        public LabelGroup LabelGroup { get; set; }

        [JsonIgnore]
        public List<DocumentLabels> DocumentLabels { get; set; } = new List<DocumentLabels>();

        [JsonIgnore]
        public List<UserLabels> UserLabels { get; set; } = new List<UserLabels>();
    }
}
