/*
 * Holds only the ID and name of a group that labels reference through LabelGroupID.
 */
using System;

namespace PriroRo.Organizer.Entities
{
    public class LabelGroup
    {
        public Guid ID { get; set; }
        public string Name { get; set; }

        public LabelGroup()
        {
        }
    }
}
