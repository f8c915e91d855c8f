/*
 * WCF contract for files addressed by virtual path: chunked reads at a byte offset, FileUpload
 * with FileData, FileUploadDone carrying a checksum, and calls reporting existence, size and a CRC
 * string.
 */
using System.ServiceModel;
using System;

namespace PriroRo.Organizer.IDataAccess
{
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IFiles
    {
        [OperationContract(Name = "GetFileChunk")]
        byte[] GetFileChunk(string virtualPath, long offset, int length);
        [OperationContract(Name = "FileUpload")]
        void FileUpload(FileData fileData);
        [OperationContract(Name = "FileUploadDone")]
        void FileUploadDone(FileUploadDone fileUploadDone);
        [OperationContract(Name = "FileExists")]
        Boolean FileExists(string virtualPath);
        [OperationContract(Name = "GetFileSize")]
        Int64 GetFileSize(String virtualPath);
        [OperationContract(Name = "GetFileCrc")]
        String GetFileCrc(String virtualPath);
    }
}
