/*
 * Serves repository files over HTTP under /api/v1/files and receives uploads in chunks. Each chunk
 * is appended to a temporary file whose open stream is kept in a static dictionary keyed by its
 * path. The done call closes that stream, compares an MD5 checksum and moves the file into the
 * repository, keeping older versions when versioning is on. Downloads go whole or by chunk, and
 * both need the file to belong to one of the client's documents.
 */
using priroRo.Organizer.OP.SQLiteDAL;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace priroRo.Organizer.OP.Server.API {
	public class FileModule : BaseModule {
		public FileModule() : base("/api/v1/files") {
			Get["/fileexists/{path}"] = _ => FileExists(_.path);
			Get["/filesize/{path}"] = _ => FileSize(_.path);
			Get["/filecrc/{path}"] = _ => FileCrc(_.path);
			Get["/getfilechunk/{path}/{offset:long}/{length:int}"] = _ => GetFileChunk(_.path, _.offset, _.length);
			Get["/getfile/{path}"] = _ => GetFile(_.path);
			Post["/fileupload"] = _ => FileUpload();
			Post["/fileuploaddone"] = _ => FileUploadDone();
		}

		private object FileExists(string path) {
			if(!CheckPath(path)) return HttpStatusCode.BadRequest;

			if(File.Exists(Path.Combine(RepositoryDirectory, path))) return true;
			return false;
		}

		private object FileSize(string path) {
			if(!CheckPath(path)) return HttpStatusCode.BadRequest;

			string filePath = Path.Combine(RepositoryDirectory, path);
			if(File.Exists(filePath)) return new FileInfo(filePath).Length.ToString();

			return HttpStatusCode.NotFound;
		}

		private object FileCrc(string path) {
			if(!CheckPath(path)) return HttpStatusCode.BadRequest;

			string filePath = Path.Combine(RepositoryDirectory, path);
			if(File.Exists(filePath)) return GetChecksum(filePath);

			return HttpStatusCode.NotFound;
		}

		private object GetFile(string path) {
			if(!CheckPath(path)) return HttpStatusCode.BadRequest;

			string filePath = Path.Combine(RepositoryDirectory, path);
			if(!File.Exists(filePath)) return HttpStatusCode.NotFound;

			// SingleOrDefault throws if more than one document has a version with this file name;
			// a file on disk with no such document gives NotFound.
			Document document = DocumentsForClient().SingleOrDefault(d => d.DocumentVersions.Count(dv => dv.FileName == path) != 0);

			if(document == null) return HttpStatusCode.NotFound;

			FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			return new Nancy.Responses.StreamResponse(() => {
				return fileStream;
			}, MimeTypes.GetMimeType(document.FileName)).AsAttachment(document.FileName);
		}

		private object GetFileChunk(string path, long offset, int length) {
			if(!CheckPath(path)) return HttpStatusCode.BadRequest;

			string filePath = Path.Combine(RepositoryDirectory, path);
			if(!File.Exists(filePath)) return HttpStatusCode.NotFound;

			Document document = DocumentsForClient().SingleOrDefault(d => d.DocumentVersions.Count(dv => dv.FileName == path) != 0 );

			if(document == null) return HttpStatusCode.NotFound; 

			byte[] buffer = new byte[length];
			using(FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
				fileStream.Seek(offset, SeekOrigin.Begin);
				fileStream.Read(buffer, 0, length);
			}

			// Only the chunk at offset 0 is logged, so a download that starts from the beginning
			// records one Open.
			if(offset == 0) {
				AddLogEntry(ActionType.Open, ObjectType.Document, document);
			}
			
			return new FileData {
				Length = buffer.Length,
				Buffer = buffer
			};
		}

		private object FileUpload() {
            FileData fileData = this.BindAndValidate<FileData>();
            if (!ModelValidationResult.IsValid) { return HttpStatusCode.BadRequest; }

            // The temporary file is named from Filename plus ClientId, so that combined name is
            // checked too.
            if(!CheckPath(fileData.Filename) || !CheckPath(fileData.Filename + fileData.ClientId)) return HttpStatusCode.BadRequest;

			string directory = Path.GetDirectoryName(Path.Combine(RepositoryDirectory, fileData.Filename));
			if(!Directory.Exists(directory)) Directory.CreateDirectory(directory);

			FileStream fileStream;
			string tempFileName = Path.Combine(TemporaryDirectory, fileData.Filename + fileData.ClientId);
			Directory.CreateDirectory(Path.GetDirectoryName(tempFileName));
			// The first chunk for a name creates the file with FileMode.Create, emptying any
			// leftover; later chunks reuse the stored stream, so chunks are written in the order
			// they arrive.
			lock(fileStreams) {
				fileStreams.TryGetValue(tempFileName, out fileStream);
				if(fileStream == null) {
					fileStream = File.Open(tempFileName, FileMode.Create, FileAccess.ReadWrite);
					fileStreams.Add(tempFileName, fileStream);
				}
			}

			fileStream.Write(fileData.Buffer, 0, fileData.Length);
			fileStream.Flush();

			return HttpStatusCode.Accepted;
		}

		private object FileUploadDone() {
			FileUploadDone fileUploadDone = this.BindAndValidate<FileUploadDone>();
            if (!ModelValidationResult.IsValid) { return HttpStatusCode.BadRequest; }

            if(!CheckPath(fileUploadDone.Filename)) return HttpStatusCode.BadRequest;

			string tempFileName = Path.Combine(TemporaryDirectory, fileUploadDone.Filename + fileUploadDone.ClientId);
			FileStream fileStream;
			// Without a stored stream no chunk was received for this name, so the request is
			// refused.
			lock(fileStreams) {
				fileStreams.TryGetValue(tempFileName, out fileStream);
				if(fileStream == null) return HttpStatusCode.BadRequest;

				fileStreams.Remove(tempFileName);
				fileStream.Close();
			}

			// A mismatch discards the whole upload; the client has to send it again from the first
			// chunk.
			if(GetChecksum(tempFileName) != fileUploadDone.Checksum) {
				File.Delete(tempFileName);
				return HttpStatusCode.ExpectationFailed;
			}

			string destFileName = Path.Combine(RepositoryDirectory, fileUploadDone.Filename);
			if (Settings.VersioningEnabled) {
				if (File.Exists(destFileName)) {
					if (fileUploadDone.DocumentId == Guid.Empty) return HttpStatusCode.BadRequest;
					string documentId = fileUploadDone.DocumentId.ToString();
					// The newest version's file is renamed to keep it, e.g. report.pdf at version
					// 3 becomes report_3.pdf, and the new upload takes the plain name as version
					// 4.
					DocumentVersion currentVersion = DB.DocumentVersions.Where(d => d.DocumentId == documentId).OrderByDescending(d => d.Version).First();
					string newVersionFilename = Path.GetFileNameWithoutExtension(fileUploadDone.Filename) + "_" + currentVersion.Version.ToString() + Path.GetExtension(fileUploadDone.Filename);
					string newVersionPath = Path.Combine(RepositoryDirectory, newVersionFilename);
					File.Move(destFileName, newVersionPath);
					currentVersion.FileName = newVersionFilename;
					DocumentVersion documentVersion = new DocumentVersion {
						DocumentId = documentId,
						Version = currentVersion.Version + 1,
						CreatedOn = DateTime.Now,
						CreatedBy = Context.CurrentUser.UserName,
						Notes = fileUploadDone.VersionComments,
						FileName = fileUploadDone.Filename
					};
					DB.DocumentVersions.Add(documentVersion);
					DB.SaveChanges();

					int numberOfVersions = DB.DocumentVersions.Where(d => d.DocumentId == documentId).Count();
					// At most MaxNumberOfVersions + 1 records stay, oldest removed first: with a
					// maximum of 2 and 5 records, the loop runs for i=5 and i=4 and leaves 3. A
					// maximum of 0 or less turns pruning off.
					if ((Settings.MaxNumberOfVersions > 0) && ((Settings.MaxNumberOfVersions + 1) < numberOfVersions)) {
						for (int i = numberOfVersions; i > (Settings.MaxNumberOfVersions + 1); i--) {
							DocumentVersion documentVersionToDelete = DB.DocumentVersions.Where(d => d.DocumentId == documentId).OrderBy(d => d.Version).First();
							File.Delete(Path.Combine(RepositoryDirectory, documentVersionToDelete.FileName));
							DB.DocumentVersions.Remove(documentVersionToDelete);
							DB.SaveChanges();
						}
					}
				}
				// No overwrite here: an existing file was already renamed above.
				File.Copy(tempFileName, destFileName);
			} else {
				File.Copy(tempFileName, destFileName, true);
			}
			File.Delete(tempFileName);
			return HttpStatusCode.Created;
		}

		private bool CheckPath(string path) {
			if(string.IsNullOrWhiteSpace(path) || Path.IsPathRooted(path)) return false; //Do not accept Absolute Path...
			// Nor a relative one that leads out of the repository, such as "../x".
			string repository = Path.GetFullPath(RepositoryDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// The trailing separator stops a sibling folder such as repo2 from passing as a path
			// inside repo.
			return Path.GetFullPath(Path.Combine(repository, path)).StartsWith(repository);
		}

		/// <summary>
		/// Static, so every module instance sees the same open uploads; access goes through lock.
		/// </summary>
		private static Dictionary<string, FileStream> fileStreams = new Dictionary<string, FileStream>();

		/// <summary>
		/// Both sides must send the MD5 as Base64, since the strings are compared exactly.
		/// </summary>
		public static string GetChecksum(string file) {
			using(FileStream stream = File.OpenRead(file)) {
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				return Convert.ToBase64String(md5.ComputeHash(stream));
			}
		}
	}

	/// <summary>
	/// Body of an upload chunk and of the reply to a chunk download.
	/// </summary>
	public class FileData {
		public string Filename { get; set; }
		public string ClientId { get; set; }
		public int Length { get; set; }
		public byte[] Buffer { get; set; }
	}

	public class FileUploadDone {
		public string Filename { get; set; }
		public string ClientId { get; set; }
		public string Checksum { get; set; }
		public Guid DocumentId { get; set; }
		public string VersionComments { get; set; }
    }
}
