/*
 * Describes one saved version of a document; every property carries DataMember, so a data contract
 * serializer includes all five.
 */
using System;
using System.Runtime.Serialization;

namespace PriroRo.Organizer.Entities
{
    [DataContract]
    public class DocumentVersion
    {
        [DataMember]
        public int Version { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string Notes { get; set; }
    }
}
