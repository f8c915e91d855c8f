/*
 * Reads file chunks, sizes, checksums and existence from the server and uploads file data, each
 * through one request keyed by a virtual path. The cached subclass memoizes existence, size and
 * checksum per path, while chunk reads and uploads always go to the server.
 */
using System;
using PriroRo.Organizer.IDataAccess;
using LazyCache;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class Files : IFiles
    {
        public byte[] GetFileChunk(string virtualPath, long offset, int length)
        {
            var result = ServiceReference.EasyHttpClient.Get("/api/v1/files/getfilechunk", new { virtualPath, offset, length }).Deserialize<FileData>();
            return result.Buffer;
        }

        public void FileUpload(FileData fileData)
        {
            ServiceReference.EasyHttpClient.Post("/api/v1/files/fileupload", fileData, "application/json");
        }

        public void FileUploadDone(FileUploadDone fileUploadDone)
        {
            ServiceReference.EasyHttpClient.Post("/api/v1/files/fileuploaddone", fileUploadDone, "application/json");
        }

        public virtual bool FileExists(string virtualPath)
        {
            return ServiceReference.EasyHttpClient.Get("/api/v1/files/fileexists", new { virtualPath }).Deserialize<bool>();
        }

        public virtual long GetFileSize(string virtualPath)
        {
            // The body is plain text, not JSON, so it is parsed directly; a non-numeric body
            // throws FormatException.
            return long.Parse(ServiceReference.EasyHttpClient.Get("/api/v1/files/filesize", new { virtualPath }).RawText);
        }

        public virtual string GetFileCrc(string virtualPath)
        {
            // Returned verbatim as the server's raw body text.
            return ServiceReference.EasyHttpClient.Get("/api/v1/files/filecrc", new { virtualPath }).RawText;
        }
    }

    public class FilesWithCache : Files
    {
        IAppCache cache = new CachingService();

        public override bool FileExists(string virtualPath)
        {
            // The path is part of the key, so each path gets its own entry, and the method name in
            // the key keeps the three cached calls apart.
            return cache.GetOrAdd($"IFile-FileExists-{virtualPath}", () => base.FileExists(virtualPath));
        }

        public override string GetFileCrc(string virtualPath)
        {
            return cache.GetOrAdd($"IFile-GetFileCrc-{virtualPath}", () => base.GetFileCrc(virtualPath));
        }

        public override long GetFileSize(string virtualPath)
        {
            return cache.GetOrAdd($"IFile-GetFileSize-{virtualPath}", () => base.GetFileSize(virtualPath));
        }
    }
}
