/*
 * Data contract for one saved version of a document: its version number, creation time, author,
 * file name and notes.
 */
using System;
using System.Runtime.Serialization;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// DataContractSerializer writes only the DataMember-marked members, and all five properties
    /// here are marked.
    /// </summary>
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
