using System;

namespace PriroRo.Organizer.IDataAccess
{
    public interface IFiles
    {
        /// <summary>
        /// Reads at most length bytes starting at the 64-bit offset, so files over 2 GB can be read
        /// in parts.
        /// </summary>
        byte[] GetFileChunk(string virtualPath, long offset, int length);
        void FileUpload(FileData fileData);
        /// <summary>
        /// Call once after every chunk has been sent through FileUpload.
        /// </summary>
        void FileUploadDone(FileUploadDone fileUploadDone);
        Boolean FileExists(string virtualPath);
        Int64 GetFileSize(String virtualPath);
        String GetFileCrc(String virtualPath);
    }
}
