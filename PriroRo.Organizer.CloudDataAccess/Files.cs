/*
 * Reads and uploads files on the remote service by virtual path, with each call blocking until it
 * gets a response. FileUpload posts the file data, and FileUploadDone is posted afterwards to
 * finish the upload. Specific failure statuses are turned into domain exceptions before the
 * generic success check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using PriroRo.Organizer.IDataAccess;
using HttpMethod = System.Net.Http.HttpMethod;

namespace PriroRo.Organizer.CloudDataAccess
{
    // ReSharper disable once InconsistentNaming
    public class Files : IFiles
	{
		public byte[] GetFileChunk(string virtualPath, long offset, int length)
		{
			// A null path is sent as empty, and escaping keeps characters such as & or ? in the
			// path from breaking the query. The offset and length are passed as plain numbers.
			var response = ServiceReference.Client.GetAsync("files/getfilechunk?path=" + Uri.EscapeDataString(virtualPath ?? string.Empty) + "&offset=" + offset + "&length=" + length).Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsByteArrayAsync().Result;
		}

		public void FileUpload(FileData fileData)
		{
			var response = ServiceReference.Client.PostAsJsonAsync("files/fileupload", fileData).Result;
			// HTTP 402 must be checked before EnsureSuccessStatusCode, or it would surface as a
			// generic HttpRequestException instead of AccountQuotaExceededException.
			if (response.StatusCode == HttpStatusCode.PaymentRequired)
				throw new AccountQuotaExceededException();
			response.EnsureSuccessStatusCode();
		}

		public void FileUploadDone(FileUploadDone fileUploadDone)
		{
			var response = ServiceReference.Client.PostAsJsonAsync("files/fileuploaddone", fileUploadDone).Result;
			// HTTP 417 becomes InvalidChecksumException, and it is checked first for the same
			// reason.
			if (response.StatusCode == HttpStatusCode.ExpectationFailed)
				throw new InvalidChecksumException();
			response.EnsureSuccessStatusCode();
		}

		public long GetFileSize(string virtualPath)
		{
			var response = ServiceReference.Client.GetAsync("files/getfilesize/?path=" + Uri.EscapeDataString(virtualPath ?? string.Empty)).Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsAsync<long>().Result;
		}

		public bool FileExists(string virtualPath)
		{
		    return true;
		}

		public string GetFileCrc(string virtualPath)
		{
			// The value comes from the getfilemd5 endpoint and is returned exactly as the string
			// the service sends.
			var response = ServiceReference.Client.GetAsync("files/getfilemd5/?path=" + Uri.EscapeDataString(virtualPath ?? string.Empty)).Result;
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsAsync<string>().Result;
		}
	}
}
