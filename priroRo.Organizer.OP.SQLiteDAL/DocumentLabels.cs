/*
 * Join entity for the document–label many-to-many link, keyed by both IDs together.
 */
using System;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public class DocumentLabels
    {
        public String DocumentId { get; set; }

        public Document Document { get; set; }

        public String LabelId { get; set; }

        public Label Label { get; set; }
    }
}
