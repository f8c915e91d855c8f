/*
 * Join entity linking users to labels, keyed by username and label ID together.
 */
using System;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class UserLabels
    {
        public String Username { get; set; }

        public User User { get; set; }

        public String LabelId { get; set; }

        public Label Label { get; set; }
    }
}
