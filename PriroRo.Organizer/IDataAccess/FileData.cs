/*
 * Payload of one FileUpload call: file name, client ID, a byte buffer and a separate Length value.
 */
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class FileData
    {
        public string Filename { get; set; }
        public String ClientId { get; set; }
        public int Length { get; set; }        
        public byte[] Buffer { get; set; }
    }
}
