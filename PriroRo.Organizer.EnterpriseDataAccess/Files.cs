/*
 * Reads and uploads files on the server by virtual path through ServiceReference.Client. A file
 * can be read in pieces with GetFileChunk, with GetFileSize giving the total length, while
 * existence and CRC are separate requests. FileUpload and FileUploadDone each post their object as
 * JSON and return nothing. Every path is URL-escaped before it is placed in a query string.
 */
using PriroRo.Organizer.IDataAccess;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public class Files : IFiles
    {
        public byte[] GetFileChunk(string virtualPath, long offset, int length)
        {
            // offset and length are numbers and need no escaping; the raw response body is
            // returned as bytes, not decoded as JSON.
            var response = ServiceReference.Client.GetAsync("api/files/getfilechunk?path=" + EscapePath(virtualPath) + "&offset=" + offset +
                "&length=" + length).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsByteArrayAsync().Result;
        }


        public void FileUpload(FileData fileData)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/files/fileupload/", fileData).Result;
            response.EnsureSuccessStatusCode();
        }

        public void FileUploadDone(FileUploadDone fileUploadDone)
        {
            // HTTP POST
            var response = ServiceReference.Client.PostAsJsonAsync("api/files/fileuploaddone/", fileUploadDone).Result;
            response.EnsureSuccessStatusCode();
        }

        public long GetFileSize(string virtualPath)
        {
            var response = ServiceReference.Client.GetAsync("api/files/getfilesize/?path=" + EscapePath(virtualPath)).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<long>().Result;
        }

        public bool FileExists(string virtualPath)
        {
            var response = ServiceReference.Client.GetAsync("api/files/fileexists/?path=" + EscapePath(virtualPath)).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<bool>().Result;
        }

        public string GetFileCrc(string virtualPath)
        {
            var response = ServiceReference.Client.GetAsync("api/files/getfilecrc/?path=" + EscapePath(virtualPath)).Result;

            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<string>().Result;
        }

        /// <summary>
        /// Escapes every reserved character, e.g. "a b/c.txt" becomes "a%20b%2Fc.txt", so slashes
        /// and ampersands inside a path cannot break up the query. A null path is turned into an
        /// empty string first, because EscapeDataString throws on null.
        /// </summary>
        private static string EscapePath(string virtualPath)
        {
            return Uri.EscapeDataString(virtualPath ?? string.Empty);
        }
    }
}
