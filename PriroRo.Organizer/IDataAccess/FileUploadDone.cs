/*
 * Argument to the FileUploadDone operation: file name, client ID, checksum, target document ID and
 * version comments.
 */
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class FileUploadDone
    {
        public string Filename { get; set; }
        public String ClientId { get; set; }
        public string Checksum { get; set; }
        public Guid DocumentId { get; set; }
        public String VersionComments { get; set; }
    }
}
