/*
 * Names a label attached to a posted document by its ID alone.
 */
using priroRo.Organizer.OP.SQLiteDAL;

namespace priroRo.Organizer.OP.Server.API
{
    class PostedLabel
    {
        public string ID { get; set; }
    }
}
