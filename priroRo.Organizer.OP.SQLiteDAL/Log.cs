/*
 * Entity for an audit record: who did which action to which object and when, plus a value of up to
 * 100 characters.
 */
using priroRo.Organizer.OP.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class Log
    {
        /// <summary>
        /// Integer key that the database assigns on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int32 ID { get; set; }
        [Required]
        public DateTime Time { get; set; }
        [Required]
        [StringLength(50)]
        public String Username { get; set; }
        [Required]
        public ObjectType ObjectType { get; set; }
        [Required]
        public String ObjectIdentity { get; set; }
        [Required]
        public ActionType Action { get; set; }
        [Required]
        [StringLength(100)]
        public String ObjectValue { get; set; }
    }
}
