/*
 * Implements a per-call WCF service for a document organizer. It stores uploaded files under a
 * repository folder. Documents, labels and label groups live in one entity store, while version
 * history, users and audit log rows live in a second one, and a Lucene index is kept in step with
 * both. Uploads arrive as chunks that FileUpload appends to a temp file held in a static stream
 * table, and FileUploadDone must follow to verify the SHA-1 checksum and place the file, adding
 * version rows when versioning is on. Label and group edits reindex affected documents on
 * background tasks, and SortAndFilter combines Lucene hits, filters and per-user label
 * restrictions into a sorted, paged, label-weighted result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.IO;

using PriroRo.Organizer.IDataAccess;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Security.Cryptography;
using LinqKit;
using LinqKit.Core;

namespace PriroRo.Organizer.ServiceLibrary
{
	/// <summary>
	/// PerCall gives every request a fresh instance, so only static members such as wcfFileStreams
	/// persist between calls. With ConcurrencyMode.Multiple several calls can reach that table at
	/// once, which is why it is read and changed only under a lock.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
	[ErrorBehavior(typeof(priroRoServiceErrorHandler))]
	public class priroRoService : IeDocService, ILabels, ILabelGroups, IDocuments, IUsers, IFiles, ISearch, IDocumentVersions, IAuditLogs
	{
		/// <summary>
		/// files being uploaded from the web client
		/// </summary>
		private static Dictionary<string, FileStream> wcfFileStreams = new Dictionary<string, FileStream>();

		/// <summary>
		/// Root folder that every client-relative path is combined with; EnsurePathInside checks
		/// that the combined result stays under it.
		/// </summary>
		private readonly string _RepositoryDirectory;

		public priroRoService()
		{
			// Copied from settings for each instance; StorageLocation returns the same setting.
			_RepositoryDirectory = ServiceSettings.LocalPath;
		}

		#region Search interface

		/// <summary>
		/// Reloads the document with its labels and groups and hands it to
		/// AddUpdateFileToLuceneIndex; an unknown ID does nothing. Label and group edits call this
		/// from background tasks, once per affected document, each call with its own context.
		/// </summary>
		public void AddSearchIndex(Guid documentId)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				Entities.Document document = context.Documents.AsDocumentAggregate().SingleOrDefault(d => d.ID == documentId);
				if (document != null)
				{					
					Lucene.AdvanceSearch.AddUpdateFileToLuceneIndex(ConvertToIndexableDocument(document));

					//This is a very cheesy way that lucene recommends to do the optimization roughly once a day. 
					if (DateTime.Now.Ticks % 1000 == 0)
					{
						Lucene.AdvanceSearch.Optimize();
					}
				}
			}
		}

		/// <summary>
		/// The document with its labels and their groups, as the search index takes it.
		/// </summary>
		public static Lucene.Entities.Document ConvertToIndexableDocument(Entities.Document document)
		{
			// Copies only scalar fields, plus a new label and group object for each label, so the
			// index entity holds no references to database entities.
			var indexable = new Lucene.Entities.Document
			{
				ID = document.ID,
				FileName = document.FileName,
				Name = document.Name,
				PriroRoID = document.PriroRoID,
				Comments = document.Comments,
				DateImported = document.DateImported,
				DateLastUpdated = document.DateLastUpdated,
				IsDeleted = document.IsDeleted
			};
			foreach (var label in document.Labels)
			{
				indexable.Labels.Add(new Lucene.Entities.Label
				{
					ID = label.ID,
					Keyword = label.Keyword,
					LabelGroup = new Lucene.Entities.LabelGroup { ID = label.LabelGroup.ID, Name = label.LabelGroup.Name }
				});
			}
			return indexable;
		}

		/// <summary>
		/// The index entry is removed by the document's FileName, not its ID, so this must run
		/// while the row still holds the name that was indexed; an unknown ID does nothing.
		/// </summary>
		public void RemoveSearchIndex(Guid documentId)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				Entities.Document document = context.Documents.SingleOrDefault(d => d.ID == documentId);
				if (document != null)
					Lucene.AdvanceSearch.DeleteFileFromLuceneIndex(document.FileName);
			}
		}

		public void OptimizeIndex()
		{
			Lucene.AdvanceSearch.Optimize();
		}

		/// <summary>
		/// Empties the whole index; documents return to it only through later AddSearchIndex calls.
		/// </summary>
		public void ClearIndex()
		{
			Lucene.AdvanceSearch.ClearLuceneIndex();
		}

		#endregion

		#region IFiles interface - File methods

		/// <summary>
		/// Returns length bytes of a repository file starting at offset, for chunked downloads; the
		/// path must be relative, non-blank and resolve inside the repository. For example, a
		/// 1,200-byte file fetched in 500-byte chunks is read at offsets 0, 500 and 1000.
		/// </summary>
		public byte[] GetFileChunk(string virtualPath, long offset, int length)
		{
			// validate path
			if (Path.IsPathRooted(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}

			// Path.Combine alone would let '..' segments climb out of the repository, so
			// EnsurePathInside resolves the full path and throws a FaultException when it escapes.
			var localPath = Path.Combine(_RepositoryDirectory, virtualPath);
			EnsurePathInside(_RepositoryDirectory, localPath);
			if (!File.Exists(localPath))
			{
				// Passes only the file name, not localPath, unlike GetFileSize and GetFileCrc.
				throw new FileNotFoundException("File was not found", Path.GetFileName(localPath));
			}			

			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var document = context.Documents.SingleOrDefault(d => d.FileName == virtualPath);
				// Logs an Open audit entry only for the first chunk (offset 0), so a download
				// split into many chunks leaves a single entry. Files with no matching Document
				// row are served without logging.
				if (document != null)
					if(offset == 0)
						Log("Open", "Document", document);
			}							

			var buffer = new byte[length];

			// Opened read-only for each call and closed right after, so no handle stays open
			// between chunk requests.
			using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
			{
				// move to offset
				stream.Seek(offset, SeekOrigin.Begin);

				stream.Read(buffer, 0, length);
			}

			return buffer;
		}

		/// <summary>
		/// Appends one chunk to a temp file named by the relative path plus the client ID. Chunks
		/// must arrive in order, because each one is written at the stream's current end. The
		/// stream stays open in wcfFileStreams across calls until FileUploadDone closes it. Two
		/// client IDs sending the same file name therefore write to separate temp files.
		/// </summary>
		public void FileUpload(FileData fileData)
		{
			// validate path
			if (Path.IsPathRooted(fileData.Filename))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(fileData.Filename))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}
			var localPath = Path.Combine(_RepositoryDirectory, fileData.Filename);
			EnsurePathInside(_RepositoryDirectory, localPath);

			var dir = Path.GetDirectoryName(localPath);
			if (!Directory.Exists(dir))
			{
				// Creates the repository subfolder now, so that FileUploadDone can later copy into
				// it.
				Directory.CreateDirectory(dir);
			}

			FileStream stream;
			// Built by plain concatenation, not Path.Combine. For example, filename 'docs\a.pdf'
			// with client ID 'c1' appends 'docs\a.pdfc1' to the temp folder, so the relative
			// folder 'docs' is created under the temp folder on the next line.
			var localTempFile = Path.GetTempPath() + fileData.Filename + fileData.ClientId;
			EnsurePathInside(Path.GetTempPath(), localTempFile);
			Directory.CreateDirectory(Path.GetDirectoryName(localTempFile));
			// fetch the existing file stream based on the operation context
			lock (wcfFileStreams)
			{
				// The table is keyed by the full temp path: the first chunk creates (and
				// truncates) the file, and later chunks find its open stream.
				wcfFileStreams.TryGetValue(localTempFile, out stream);
				if (stream == null)
				{
					stream = File.Open(localTempFile, FileMode.Create, FileAccess.ReadWrite);
					wcfFileStreams.Add(localTempFile, stream);
				}
			}

			// Writes fileData.Length bytes, so the buffer may be larger than the data it carries;
			// Flush pushes the chunk to disk before the call returns.
			stream.Write(fileData.Buffer, 0, fileData.Length);
			stream.Flush();
		}

		/// <summary>
		/// Finishes an upload in this order: remove and close the temp stream, check the client's
		/// checksum, place the file in the repository (with version bookkeeping when versioning is
		/// on), then delete the temp file. It must follow the FileUpload calls for the same file
		/// name and client ID. A call with no open stream faults before any file is touched.
		/// </summary>
		public void FileUploadDone(FileUploadDone fileUploadDone)
		{
			// validate path
			if (Path.IsPathRooted(fileUploadDone.Filename))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(fileUploadDone.Filename))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}


			FileStream wcfFileStream;
			// Must rebuild the temp path exactly as FileUpload did, or the stream lookup below
			// finds nothing.
			var localTempFile = Path.GetTempPath() + fileUploadDone.Filename + fileUploadDone.ClientId;
			EnsurePathInside(Path.GetTempPath(), localTempFile);
			EnsurePathInside(_RepositoryDirectory, Path.Combine(_RepositoryDirectory, fileUploadDone.Filename));
			lock (wcfFileStreams)
			{
				wcfFileStreams.TryGetValue(localTempFile, out wcfFileStream);
				// Removing the entry before closing means a later FileUpload with the same key
				// starts a fresh temp file instead of finding a closed stream.
				if (wcfFileStream != null)
				{
					wcfFileStreams.Remove(localTempFile);
					wcfFileStream.Close();
				}
				else
					throw new FaultException("Cannot close file that is not yet uploaded");
			}

			//Validate file checksum
			string fileChecksum;
			// Hashes the closed temp file with SHA-1 and encodes it in Base32, the same form
			// GetChecksum produces, so it can be compared with GetFileCrc results for stored
			// files.
			using (var tempFile = File.Open(localTempFile, FileMode.Open, FileAccess.Read))
			{
				var sha1 = new SHA1Managed();
				var bytes = sha1.ComputeHash(tempFile);
				fileChecksum = Base32.ToBase32String(bytes);
			}

			// On a mismatch the temp file is deleted, so every chunk has to be uploaded again.
			if (fileChecksum != fileUploadDone.Checksum)
			{
				File.Delete(localTempFile);
				throw new FaultException("Invalid File Checksum.");
			}
			var localPath = Path.Combine(_RepositoryDirectory, fileUploadDone.Filename);

			if (ServiceSettings.VersioningEnabled)
			{
				// Only the replacement of an existing file goes through versioning; a new file
				// goes straight to the copy. Insert(Document) is what writes a version 1 row.
				if (File.Exists(localPath))
				{
					// Replacing a file needs the document ID to find its version rows.
					if (fileUploadDone.DocumentId == Guid.Empty)
					{
						throw new FaultException("Invalid File Header.");
					}

					using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
					{
						//get the latest version
						var documentGuid = fileUploadDone.DocumentId;
						// First throws when the document has no version rows, and that happens
						// before the stored file is moved.
						var latestVersion = context.DocumentVersions.Where(d => d.ID == documentGuid).OrderByDescending(d => d.Version).First();

						//move the current file to a new version
						var currentVersioned = Path.GetFileNameWithoutExtension(fileUploadDone.Filename) + "_" + latestVersion.Version + Path.GetExtension(fileUploadDone.Filename);
						var currentVersionedPath = Path.Combine(_RepositoryDirectory, currentVersioned);
						File.Move(localPath, currentVersionedPath);

						//update version history to point to it
						latestVersion.FileName = currentVersioned;

						//create a new version to point at the new file
						var nextVersion = new DocumentVersion();
						nextVersion.ID = documentGuid;
						nextVersion.Version = latestVersion.Version + 1;
						nextVersion.CreatedOn = DateTime.Now;
						nextVersion.CreatedBy = GetUserName();
						nextVersion.Notes = fileUploadDone.VersionComments;
						nextVersion.FileName = fileUploadDone.Filename;
						context.DocumentVersions.AddObject(nextVersion);

						//save this all
						context.SaveChanges();

						//clean out versions that have gone past the maximum
						var count = context.DocumentVersions.Where(d => d.ID == documentGuid).Count();
						// Keeps MaxNumberOfVersions + 1 rows, and zero means no limit. Example:
						// with a limit of 5 and 8 rows, the loop runs for i = 8 and 7, deleting
						// the two lowest versions and their files, which leaves 6.
						if (ServiceSettings.MaxNumberOfVersions > 0 && ServiceSettings.MaxNumberOfVersions + 1 < count)
						{							
							for (int i = count; i > (ServiceSettings.MaxNumberOfVersions + 1); i--)
							{
								//get the oldest version
								var oldestVersion = context.DocumentVersions.Where(d => d.ID == documentGuid).OrderBy(d => d.Version).First();
								var oldestFilePath = Path.Combine(_RepositoryDirectory, oldestVersion.FileName);
								File.Delete(oldestFilePath);
								context.DocumentVersions.DeleteObject(oldestVersion);
								context.SaveChanges();

							}
						}
					}
				}
				// No overwrite flag is needed: either the file did not exist or it was just moved
				// aside, so localPath is free.
				File.Copy(localTempFile, localPath);
			}
			else
			{
				// Without versioning the upload simply overwrites the stored file.
				File.Copy(localTempFile, localPath, true);
			}
						
			File.Delete(localTempFile);
		}

		/// <summary>
		/// Applies the same path checks as GetFileChunk, so a path outside the repository faults
		/// instead of returning false.
		/// </summary>
		public bool FileExists(string virtualPath)
		{
			// validate path
			if (Path.IsPathRooted(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}

			var localPath = Path.Combine(_RepositoryDirectory, virtualPath);
			EnsurePathInside(_RepositoryDirectory, localPath);
			if (File.Exists(localPath))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Size in bytes; unlike FileExists, a missing file throws FileNotFoundException carrying
		/// the full local path.
		/// </summary>
		public long GetFileSize(string virtualPath)
		{
			// validate path
			if (Path.IsPathRooted(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}

			var localPath = Path.Combine(_RepositoryDirectory, virtualPath);
			EnsurePathInside(_RepositoryDirectory, localPath);
			if (File.Exists(localPath))
			{
				var fi = new FileInfo(localPath);
				return fi.Length;
			}

			throw new FileNotFoundException("GetFileSize: File not found", localPath);
		}

		/// <summary>
		/// Returns the Base32 SHA-1 digest of a stored file, in the same form FileUploadDone
		/// compares against the client's checksum.
		/// </summary>
		public string GetFileCrc(string virtualPath)
		{
			// validate path
			if (Path.IsPathRooted(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is Rooted.");
			}

			if (String.IsNullOrWhiteSpace(virtualPath))
			{
				throw new FaultException("Invalid Path speicified. Path is empty.");
			}

			var localPath = Path.Combine(_RepositoryDirectory, virtualPath);
			EnsurePathInside(_RepositoryDirectory, localPath);
			if (File.Exists(localPath))
			{
				return GetChecksum(localPath);
			}

			throw new FileNotFoundException("GetFileCrc: File not found", localPath);
		}

		/// <summary>
		/// ComputeHash reads the stream in blocks, so large files are hashed without being loaded
		/// whole into memory.
		/// </summary>
		public static string GetChecksum(string file)
		{
			using (FileStream stream = File.OpenRead(file))
			{
				var sha1 = new SHA1Managed();
				var bytes = sha1.ComputeHash(stream);

				return Base32.ToBase32String(bytes);
			}
		}

		/// <summary>
		/// Throws a FaultException unless path resolves under baseDirectory, and a blank base means
		/// the current directory. GetFullPath collapses '..' segments, and the trailing separator
		/// stops a sibling folder with the same prefix from passing. Example: base 'C:\Repo'
		/// becomes 'C:\Repo\'; 'C:\Repo\..\Repo2\f' resolves to 'C:\Repo2\f' and fails, while
		/// 'C:\Repo\sub\f' passes. The comparison ignores case.
		/// </summary>
		private static void EnsurePathInside(string baseDirectory, string path)
		{
			var basePath = Path.GetFullPath(String.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new FaultException("Invalid Path speicified. Path is outside its base folder.");
			}
		}

		public void DeleteFile(string virtualPath)
		{
		}

		#endregion

		#region ILabels Interface

		/// <summary>
		/// Public interface to fetch a Label by its id
		/// </summary>
		/// <param name="id"></param>
		public Entities.Label Get(Guid id)
		{
			// Returns null when no label has this ID.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var label = context.Labels.AsLabelAggregate().SingleOrDefault(l => l.ID == id);
				return label;
			}
		}

		/// <summary>
		/// Fetches all labels in the database, irrespective of labels assigned to any document.
		/// </summary>
		/// <returns></returns>
		public List<Entities.Label> GetAll()
		{
			// Administrators see every label; everyone else sees only the labels
			// GetCurrentUserAllowedLabels returns.
			if (IsCurrentUserAdministrator())
			{
				using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
				{
					return context.Labels.AsLabelAggregate().ToList();
				}				
			}
			else
			{
				//get allowed tags
				var tagIds = GetCurrentUserAllowedLabels();

				using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
				{
					return context.Labels.AsLabelAggregate().Where(t => tagIds.Contains(t.ID)).ToList();			
				}
			}
		}

		/// <summary>
		/// A tag counts as allowed when the current user is not among its Users, so being listed on
		/// a tag is what excludes a user. The IDs come from the second store and are matched
		/// against label IDs in the first.
		/// </summary>
		private List<Guid> GetCurrentUserAllowedLabels()
		{
			string userName = GetUserName();

			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				return context.Tags.Where(t => t.Users.Count(u => u.Username == userName) == 0).Select(t => t.ID).ToList();		
			}
		}

		/// <summary>
		/// The complement of GetCurrentUserAllowedLabels: tags whose Users include the current
		/// user. SortAndFilter uses it to hide every document carrying any such tag.
		/// </summary>
		private List<Guid> GetCurrentUserDisallowedLabels()
		{
			string userName = GetUserName();

			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				return context.Tags.Where(t => t.Users.Count(u => u.Username == userName) != 0).Select(t => t.ID).ToList();
			}
		}		

		/// <summary>
		/// True only when a user row with this name exists and its IsAdministrator is true; an
		/// unknown user or a null flag counts as non-admin.
		/// </summary>
		private bool IsCurrentUserAdministrator()
		{
			string userName = GetUserName();

			bool? isAdmin = null;
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				var user = context.Users.SingleOrDefault(u => u.Username == userName);
				if (user != null)
				{
					isAdmin = user.IsAdministrator;
				}
			}			

			if (isAdmin == true)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Method to delete a label
		/// </summary>
		public void Delete(Entities.Label label)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{

				//For background search indexing
				var documents = context.Documents.Where(d => d.Labels.Count(l => l.ID == label.ID) > 0).ToList();

				label.MarkAsDeleted();
				context.Labels.ApplyChanges(label);
				context.SaveChanges();
				Log("Delete", "Label", label);
				// Reindexing runs on a background task; each AddSearchIndex call opens its own
				// context, because this one is disposed when the using block ends.
				Task.Factory.StartNew(() =>
				{
					foreach (Entities.Document document in documents)
					{
						AddSearchIndex(document.ID);
					}
				});								
			}
		}

		/// <summary>
		/// Method to persist a new label
		/// </summary>
		/// <param name="label"></param>
		public void Insert(Entities.Label label)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				context.Labels.ApplyChanges(label);
				context.SaveChanges();
				Log("Add", "Label", label);
			}

		}

		/// <summary>
		/// Method to update attributes for a specific label
		/// </summary>
		/// <param name="label"></param>
		public void Update(Entities.Label label)
		{			
			// Follows the same collect, save, log and reindex order as Delete(Label), so the index
			// picks up the updated keyword for every linked document.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				//For background search indexing
				var documents = context.Documents.Where(d => d.Labels.Count(l => l.ID == label.ID) > 0).ToList();

				context.Labels.ApplyChanges(label);
				context.SaveChanges();
				Log("Update", "Label", label);
				Task.Factory.StartNew(() =>
				{
					foreach (Entities.Document document in documents)
					{
						AddSearchIndex(document.ID);
					}
				});
			}			
		}

		#endregion

		#region ILabelGroups Interface

		List<Entities.LabelGroup> ILabelGroups.GetAll()
		{
			// Non-administrators see a group when it has no labels or at least one allowed label;
			// a group whose labels are all restricted is hidden.
			if (IsCurrentUserAdministrator())
			{
				using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
				{
					return context.LabelGroups.ToList(); 
				}					
			}
			else
			{
				//get allowed tags
				var tagIds = GetCurrentUserAllowedLabels();

				using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
				{
					return context.LabelGroups.Where(lg => lg.Labels.Count == 0 || lg.Labels.Any(t => tagIds.Contains(t.ID))).ToList(); 
				}
			}
		}

		Entities.LabelGroup ILabelGroups.Get(Guid id)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				// Returns null when no group has this ID.
				var label = context.LabelGroups.SingleOrDefault(lg => lg.ID == id);
				return label;
			}
		}

		/// <summary>
		/// Method to delete a label group
		/// </summary>
		public void Delete(Entities.LabelGroup labelGroup)
		{
			// Affected documents are those with any label in this group; they are reindexed in the
			// background as in Delete(Label).
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{

				//For background search indexing
				var documents = context.Documents.Where(d => d.Labels.Count(l => l.LabelGroup.ID == labelGroup.ID) > 0).ToList();

				labelGroup.MarkAsDeleted();
				context.LabelGroups.ApplyChanges(labelGroup);
				context.SaveChanges();
				Log("Delete", "LabelGroup", labelGroup);
				Task.Factory.StartNew(() =>
				{
					foreach (Entities.Document document in documents)
					{
						AddSearchIndex(document.ID);
					}
				});								
			}
		}

		/// <summary>
		/// Method to persist a new label group
		/// </summary>
		/// <param name="labelGroup"></param>
		public void Insert(Entities.LabelGroup labelGroup)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				context.LabelGroups.ApplyChanges(labelGroup);
				context.SaveChanges();
				Log("Add", "LabelGroup", labelGroup);
			}

		}

		/// <summary>
		/// Method to update attributes for a specific label group
		/// </summary>
		/// <param name="labelGroup"></param>
		public void Update(Entities.LabelGroup labelGroup)
		{			
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				//For background search indexing
				var documents = context.Documents.Where(d => d.Labels.Count(l => l.LabelGroup.ID == labelGroup.ID) > 0).ToList();

				context.LabelGroups.ApplyChanges(labelGroup);
				context.SaveChanges();
				Log("Update", "LabelGroup", labelGroup);
				Task.Factory.StartNew(() =>
				{
					foreach (Entities.Document document in documents)
					{
						AddSearchIndex(document.ID);
					}
				});
			}			
		}

		#endregion

		#region IDocuments Interface

		/// <summary>
		/// Count all documents
		/// </summary>
		/// <returns></returns>
		public int Count()
		{
			// Counts every document row, including those marked deleted.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				return context.Documents.Count();
			}
		}		

		/// <summary>
		/// Method to persist a new Document reference
		/// </summary>
		/// <param name="document"></param>
		public void Insert(Entities.Document document)
		{
			// Saves the document in the main store and logs it, then writes its version 1 row
			// ('Original File') in the versions store; the two stores use separate contexts and
			// separate saves. DateLastUpdated is stamped first, so the version's CreatedOn equals
			// it.
			using (var contextEx = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
				{
					document.DateLastUpdated = DateTime.Now;
					
					context.Documents.ApplyChanges(document);
					context.SaveChanges();

					Log("Add", "Document", document);

					var version = new DocumentVersion();
					version.ID = document.ID;
					version.Version = 1;
					version.CreatedOn = document.DateLastUpdated;
					version.CreatedBy = GetUserName();
					version.Notes = "Original File";
					version.FileName = document.FileName;
					contextEx.DocumentVersions.AddObject(version);
					contextEx.SaveChanges();
				}
			}
		}

		/// <summary>
		/// The caller's name comes from a custom 'identity' message header. Any failure to read it,
		/// such as no current operation context or a missing header, yields 'Anonymous'. Audit
		/// rows, version rows and the label permission checks all use this value.
		/// </summary>
		private string GetUserName()
		{
			if (IsSystemInstance)
			{
				return "SYSTEM";
			}

			try
			{
				return System.ServiceModel.OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("identity", "http://www.priroRoOrganizer.com");
			}
			catch
			{
			}
			return "Anonymous";
		}

		/// <summary>
		/// Method to update attributes on a specific Document
		/// </summary>
		/// <param name="document"></param>
		public void Update(Entities.Document document)
		{
			// Stamps DateLastUpdated on the caller's object before applying it, so the value sent
			// by the client is replaced.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				document.DateLastUpdated = DateTime.Now;
				context.Documents.ApplyChanges(document);
				context.SaveChanges();
				Log("Update", "Document", document);
			}			
		}

		/// <summary>
		/// Builds one page of the document list. Visible documents are filtered, sorted into an ID
		/// list and paged, then the page is reloaded with labels. Label counts over the whole
		/// filtered set become weights from 1 to 5. TotalNumberOfDocuments counts what the user may
		/// see before filtering, and FilteredNumberOfDocuments counts what remains after it.
		/// </summary>
		public SortAndFilterReturnValue SortAndFilter(string searchText, string sortOrder, HashSet<Guid> searchCategoryIDs,
			HashSet<Guid> searchLabelIDs, bool showOnlyUntagged, string documentFilter, int pageNumber, int pageSize, string dateFilter, DateTime? fromDate, DateTime? throughDate)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				// Opening the connection once keeps it open for the many queries below, instead of
				// opening it again for each query.
				context.Connection.Open();
				var sortedAndFilteredDocumentDtos = new SortAndFilterReturnValue();
				
				List<Guid> advancedSearchResults = new List<Guid>();
				if (!string.IsNullOrWhiteSpace(searchText))
				{
					// Lucene hits are fetched once and later act as a list of allowed IDs; when
					// searchText is blank the list stays empty and no text filter is applied.
					advancedSearchResults = Search(searchText);
				}

				IQueryable<Entities.Document> documentsList;
				if (IsCurrentUserAdministrator())
				{
					documentsList = context.Documents.Where(d => d.IsDeleted == null || d.IsDeleted == false);
				}
				else
				{
					// Non-admins lose every document carrying at least one label restricted for
					// them; soft-deleted rows are excluded for everyone.
					var tagIds = GetCurrentUserDisallowedLabels();
					documentsList = context.Documents.Where(d => d.IsDeleted == null || d.IsDeleted == false).Where(d => !d.Labels.Any(l => tagIds.Contains(l.ID)));
				}				

				sortedAndFilteredDocumentDtos.TotalNumberOfDocuments = documentsList.Count();

				var filteredDocumentsSet = new List<DocumentDto>();
				
				// A large hit list is sent to the database in slices of 500 IDs, each run through
				// the full filter. The results are merged through a HashSet so that no ID is added
				// twice. Example: 1,250 hits give slices [0,500), [500,1000) and [1000,1250).
				if (advancedSearchResults.Count > 1000)
				{
					var partitioner = Partitioner.Create(0, advancedSearchResults.Count, 500);

					HashSet<Guid> currentAddedDocumentDtos = new HashSet<Guid>();

					foreach (var range in partitioner.GetDynamicPartitions())
					{
						// 'range' is the range [range.Item1,range.Item2)
						var currentRange = advancedSearchResults.Skip(range.Item1).Take(range.Item2 - range.Item1).ToList();

						//Get the fitered documents within this range
						var currentlyFilteredDocs = GetFilteredDocumentIds(documentsList, fromDate, throughDate, dateFilter, showOnlyUntagged, searchLabelIDs, searchCategoryIDs,
							searchText, currentRange, documentFilter);

						foreach (var currentlyFilteredDoc in currentlyFilteredDocs)
						{
							if (!currentAddedDocumentDtos.Contains(currentlyFilteredDoc.ID))
							{
								filteredDocumentsSet.Add(currentlyFilteredDoc);
								currentAddedDocumentDtos.Add(currentlyFilteredDoc.ID);
							}
						}
					}
				}
				else
				{
					filteredDocumentsSet.AddRange(GetFilteredDocumentIds(documentsList, fromDate, throughDate, dateFilter, showOnlyUntagged, searchLabelIDs, searchCategoryIDs,
						searchText, advancedSearchResults, documentFilter));
				}

				// This overload sorts the DocumentDto rows in memory and returns only their IDs,
				// in that order.
				var sortedAndFilteredDocumentIds = AddSortOrder(sortOrder, filteredDocumentsSet);

				sortedAndFilteredDocumentDtos.FilteredNumberOfDocuments = sortedAndFilteredDocumentIds.Count();

				// fine adjust the pageNumber
				pageNumber = (pageNumber <= 0) ? 1 : pageNumber;

				// Example: page 3 with pageSize 20 skips 40 IDs and takes the next 20; a page past
				// the end yields an empty list.
				var finalListOfsortedAndFilteredDocumentDtos = sortedAndFilteredDocumentIds.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();

				// The Contains query does not keep the page's order, so AddSortOrder sorts the
				// reloaded rows again in SQL.
				IQueryable<Entities.Document> returnDocuments = context.Documents.AsDocumentAggregate()
					.Where(doc => finalListOfsortedAndFilteredDocumentDtos.Contains(doc.ID));
				returnDocuments = AddSortOrder(sortOrder, returnDocuments);

				sortedAndFilteredDocumentDtos.FilteredDocuments = returnDocuments.ToList();				
				sortedAndFilteredDocumentDtos.WeightedLabels = new List<WeightedLabel>();

				// Label weights are skipped in untagged-only views and for empty results.
				if (!showOnlyUntagged && sortedAndFilteredDocumentIds.Count != 0)
				{
					Dictionary<Guid, LabelDto> labelGroupCountDictionary = new Dictionary<Guid, LabelDto>();

					// When the filters removed nothing, the filtered set equals documentsList, so
					// the counts come from one grouped query over it instead of from ID slices.
					if (sortedAndFilteredDocumentDtos.TotalNumberOfDocuments == sortedAndFilteredDocumentDtos.FilteredNumberOfDocuments)
					{
						//Compute tag counts - simplest computation						
						var collectedLabelGroups = (from d in documentsList.SelectMany(d => d.Labels)
													where !searchLabelIDs.Contains(d.ID)
													group d by d into g
													select new LabelDto
													{
														Label = g.Key,
														Count = g.Count()
													}
													).ToList();
						foreach (var collectedLabelGroup in collectedLabelGroups)
						{
							labelGroupCountDictionary[collectedLabelGroup.Label.ID] = collectedLabelGroup;
						}						
					}
					else
					{
						//Compute tag counts - num documentIds > 1000 result in an error 
						//so just chunk it up

						var partitioner = Partitioner.Create(0, sortedAndFilteredDocumentIds.Count, 250);

						// Slices of 250 IDs are counted separately, and the counts are summed per
						// label ID, so a label found in several slices gets its total.
						foreach (var range in partitioner.GetDynamicPartitions())
						{
							var documentIdRange = sortedAndFilteredDocumentIds.Skip(range.Item1).Take(range.Item2 - range.Item1).ToList();
							var collectedLabelGroups = (from d in context.Documents.AsDocumentAggregate().Where(d => documentIdRange.Contains(d.ID)).SelectMany(d => d.Labels)
														where !searchLabelIDs.Contains(d.ID)
														group d by d into g
														select new LabelDto
														{
															Label = g.Key,
															Count = g.Count()
														}
													).ToList();

							foreach (var collectedLabel in collectedLabelGroups)
							{
								if (labelGroupCountDictionary.ContainsKey(collectedLabel.Label.ID))
								{
									labelGroupCountDictionary[collectedLabel.Label.ID].Count += collectedLabel.Count;
								}
								else
								{
									labelGroupCountDictionary[collectedLabel.Label.ID] = collectedLabel;
								}
							}
						}
					}

					var labelGroupCounts = labelGroupCountDictionary.Values;

					if (labelGroupCounts.Count() != 0)
					{
						// Weights scale each count between the smallest and the largest. With
						// counts 2, 5 and 10, the label with 5 gets (5-2)/(10-2)*100 = 37.5, which
						// is weight 2. When all counts are equal, 0/0 gives NaN, every comparison
						// in GetWeightFromPercentage is false, and each label gets weight 3.
						var maxCount = labelGroupCounts.Select(g => g.Count).Max();
						var minCount = labelGroupCounts.Select(g => g.Count).Min();

						// Returned alphabetically by keyword, not by weight.
						sortedAndFilteredDocumentDtos.WeightedLabels = labelGroupCounts.Select(
							g => new WeightedLabel { Label = g.Label, Weight = GetWeightFromPercentage((((float)(g.Count - minCount) / (float)(maxCount - minCount) * 100))), Count = g.Count }
							).OrderBy(g => g.Label.Keyword).ToList();
					}
				}
				return sortedAndFilteredDocumentDtos;
			}
		}

		/// <summary>
		/// Adds every filter as a further Where on documentsList and returns only ID, name and
		/// import date; nothing runs against the database until the final ToList.
		/// </summary>
		private List<DocumentDto> GetFilteredDocumentIds(IQueryable<Entities.Document> documentsList, DateTime? fromDate, DateTime? throughDate, string dateFilter, bool showOnlyUntagged, 
			HashSet<Guid> searchLabelIDs, HashSet<Guid> searchCategoryIDs, string searchText, List<Guid> advancedSearchResults, string documentFilter)
		{
			IQueryable<Entities.Document> filteredDocumentsSet = documentsList;
			filteredDocumentsSet = filteredDocumentsSet.Select(doc => doc);

			if (fromDate != null)
			{
				var start = fromDate.Value.Date;
				// The end bound is exclusive and one day past throughDate, so documents from any
				// time on that last day still match. Without throughDate the range runs to
				// SqlDateTime.MaxValue. Dates are filtered only when fromDate is given.
				var finish = throughDate.HasValue ? throughDate.Value.Date.AddDays(1) : System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
				// 'CREATED' filters on DateImported; any other value filters on DateLastUpdated.
				if (dateFilter == "CREATED")
				{										
					filteredDocumentsSet = filteredDocumentsSet.Where(d => d.DateImported >= start && d.DateImported < finish);
				}
				else
				{
					filteredDocumentsSet = filteredDocumentsSet.Where(d => d.DateLastUpdated >= start && d.DateLastUpdated < finish);
				}
			}

			if (showOnlyUntagged)
			{
				// Untagged-only mode skips the label, category and text filters entirely.
				filteredDocumentsSet = filteredDocumentsSet.Where(d => d.Labels.Count == 0);					
			}
			else
			{
				// Filtering with And (&) for labels and categories meaning documents selected by default contain ALL of selected tags

				if (searchLabelIDs.Count != 0)
				{
					foreach (var labelID in searchLabelIDs)
					{
						filteredDocumentsSet = filteredDocumentsSet.Where(d => d.Labels.Where(l => l.ID == labelID).Count() > 0);
					}
				}

				if (searchCategoryIDs.Count != 0)
				{
					// Each selected category needs at least one label from that group, so with two
					// categories a document needs a label from each of them.
					foreach (var categoryID in searchCategoryIDs)
					{
						filteredDocumentsSet = filteredDocumentsSet.Where(d => d.Labels.Where(t => t.LabelGroup.ID == categoryID).Count() > 0);
					}
				}

				if (!string.IsNullOrWhiteSpace(searchText))
				{
					// The predicate starts as False and is ORed with the hit list only when Lucene
					// returned IDs, so a search with no hits matches no documents. AsExpandable
					// lets LinqKit inline the combined expression for the query provider.
					var predicate = LinqKit.PredicateBuilder.False<Entities.Document>();
					if (advancedSearchResults.Count > 0)
					{
						var orPredicate = LinqKit.PredicateBuilder.False<Entities.Document>();                        
						orPredicate = orPredicate.Or(d => advancedSearchResults.Contains(d.ID));
						predicate = predicate.Or(orPredicate);
					}
					filteredDocumentsSet = filteredDocumentsSet.AsExpandable().Where(predicate);
				}
			}
			
			if (!string.IsNullOrWhiteSpace(documentFilter))
			{
				// An unrecognised filter value leaves the extension list empty, so the False
				// predicate matches nothing.
				filteredDocumentsSet = filteredDocumentsSet.AsExpandable().Where(GetDocumentFilterPredicate(documentFilter));
			}

			return filteredDocumentsSet.Select(d => new DocumentDto
			{ 
				ID = d.ID,				
				Name = d.Name,
				DateImported = d.DateImported
			}).ToList();
		}		

		/// <summary>
		/// ORs one EndsWith test per extension of the chosen type onto a False seed. Example: 'PDF'
		/// yields d =&gt; false || d.FileName.EndsWith(".pdf").
		/// </summary>
		private static Expression<Func<Entities.Document, bool>> GetDocumentFilterPredicate(string documentFilter)
		{
			var predicate = LinqKit.PredicateBuilder.False<Entities.Document>();

			var filters = new List<string>();
			if (documentFilter == "XPS")
			{
				filters = new string[] { ".xps" }.ToList();
			}
			else if (documentFilter == "OFFICE")
			{
				filters = new string[] { ".doc", ".docx", ".ppt", ".pptx", ".xls", ".xlsx" }.ToList();
			}
			else if (documentFilter == "PICTURE")
			{
				filters = new string[] { ".bmp", ".dib", ".jpg", ".jpeg", ".jpe", ".gif", ".tif", ".tiff", ".png" }.ToList();
			}
			else if (documentFilter == "PDF")
			{
				filters = new string[] { ".pdf" }.ToList();
			}
			foreach (var tempFilter in filters)
			{
				predicate = predicate.Or(d => d.FileName.EndsWith(tempFilter));
			}
			return predicate;
		}

		/// <summary>
		/// Any sortOrder other than the three named values sorts by name descending, which is how
		/// 'NameZA' is handled.
		/// </summary>
		private static List<Guid> AddSortOrder(string sortOrder, List<DocumentDto> returnDocuments)
		{
			if (sortOrder == "Ascending")
			{
				return returnDocuments.OrderBy(d => d.DateImported).Select(d => d.ID).ToList();
			}
			else if (sortOrder == "Descending")
			{
				return returnDocuments.OrderByDescending(d => d.DateImported).Select(d => d.ID).ToList(); 
			}
			else if (sortOrder == "NameAZ")
			{
				return returnDocuments.OrderBy(d => d.Name).Select(d => d.ID).ToList();
			}
			else
			{
				return returnDocuments.OrderByDescending(d => d.Name).Select(d => d.ID).ToList();
			}
		}

		/// <summary>
		/// Matches the list overload for the four named values; any other value leaves the query
		/// unsorted, so the page's rows come back in database order.
		/// </summary>
		private static IQueryable<Entities.Document> AddSortOrder(string sortOrder, IQueryable<Entities.Document> returnDocuments)
		{
			if (sortOrder == "Ascending")
			{
				returnDocuments = returnDocuments.OrderBy(d => d.DateImported);
			}
			else if (sortOrder == "Descending")
			{
				returnDocuments = returnDocuments.OrderByDescending(d => d.DateImported);
			}
			else if (sortOrder == "NameAZ")
			{
				returnDocuments = returnDocuments.OrderBy(d => d.Name);
			}
			else if (sortOrder == "NameZA")
			{
				returnDocuments = returnDocuments.OrderByDescending(d => d.Name);
			}			
			return returnDocuments;
		}
		
		/// <summary>
		/// Maps 0 to 100 onto weights: 5 at 90 or more, 4 at 60, 3 at 40, 2 at 20 and 1 below 20.
		/// The final return is reached only for NaN.
		/// </summary>
		private int GetWeightFromPercentage(float weightPercent)
		{
			if (weightPercent >= 90)
				return 5;
			if (weightPercent >= 60)
				return 4;
			if (weightPercent >= 40)
				return 3;
			if (weightPercent >= 20)
				return 2;
			if (weightPercent < 20)
				return 1;
			return 3;
		}

		/// <summary>
		/// Asks Lucene for all hits in one page of int.MaxValue and returns their document IDs. Any
		/// exception gives an empty list, which SortAndFilter then treats as no matches.
		/// </summary>
		private static List<Guid> Search(string searchCriteria)
		{
			var searchResults = new List<Guid>();
			try
			{
				//LUCENE SEARCH: every document whose text, name or labels match
				searchResults = Lucene.AdvanceSearch.Search(new Lucene.SearchCriteria { SearchText = searchCriteria, SortOrder = "Ascending", PageNumber = 1, PageSize = int.MaxValue }).FilteredDocuments;
			}
			catch
			{
			}

			return searchResults;
		}

		/// <summary>
		/// Method to fetch a specific Document instance
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		Entities.Document IDocuments.Get(Guid id)
		{
			// Returns null when no document has this ID.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var document = context.Documents.AsDocumentAggregate().SingleOrDefault(d => d.ID == id);
				return document;
			}
		}

		/// <summary>
		/// This method fetches all the documents in the data store.
		/// </summary>
		/// <returns></returns>
		public List<Guid> GetAll(int skip, int take)
		{
			// Returns document IDs with the newest import first, soft-deleted ones included. For
			// example, skip 20 and take 10 give the 21st to 30th newest.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var docs = context.Documents.OrderByDescending(d => d.DateImported).Select(d=>d.ID);
				return docs.Skip(skip).Take(take).ToList();
			}
		}
		
		/// <summary>
		/// Method to delete Document instance in the biz layer and in the data store
		/// </summary>
		/// <param name="document"></param>
		public void Delete(Entities.Document document)
		{
			// Marks the row deleted and stamps DateDeleted instead of removing it; the file and
			// its version rows stay. SortAndFilter hides such rows. An unknown ID does nothing and
			// is not logged.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var doc = context.Documents.SingleOrDefault(d => d.ID == document.ID);
				if (doc != null)
				{
					doc.IsDeleted = true;
					doc.DateDeleted = DateTime.Now;
					context.SaveChanges();
					Log("Delete", "Document", document);
				}
			}			
		}

		/// <summary>
		/// Method to obtain all labels linked to a document
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public IEnumerable<Entities.Label> GetLabels(Guid id)
		{
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				// Single throws when no document has this ID.
				return context.Documents.AsDocumentAggregate().Single(d => d.ID == id).Labels;
			}
		}

		/// <summary>
		/// Method to associate a specific tag with a document
		/// </summary>
		/// <param name="documentId"></param>
		/// <param name="labelId"></param>
		public void AddLabel(Guid documentId, Guid labelId)
		{
			// Adds the link only when the document lacks it, so repeated calls leave a single
			// link. An unknown label ID is ignored, while an unknown document ID throws from
			// Single.
			using (var context = new Entities.PriroRoDBEntities(ServiceSettings.EntityConnectionString))
			{
				var doc = context.Documents.AsDocumentAggregate().Single(d => d.ID == documentId);
				if (doc.Labels.Count(l => l.ID == labelId) == 0)
				{
					var label = context.Labels.AsLabelAggregate().SingleOrDefault(l => l.ID == labelId);
					if (label != null)
					{
						doc.Labels.Add(label);
						context.SaveChanges();
					}
				}
			}
		}
		#endregion

		#region IFiles Interface
		/// <summary>
		/// The same setting the constructor copies into _RepositoryDirectory.
		/// </summary>
		public string StorageLocation()
		{
			return ServiceSettings.LocalPath;
		}

		#endregion

		#region IUsers Interface
		/// <summary>
		/// Validates password and for an user and returns the user's permissions. Return null if failed.
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public Permissions? GetPermissions(string userName, string password)
		{
			// Returns null for an unknown name or for a password that differs even in case, since
			// the comparison is ordinal. Administrators get Administrator whatever their
			// PermissionsEnum holds.
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				var user = context.Users.SingleOrDefault(u => u.Username == userName);
				if (user != null && user.Password.Equals(password, StringComparison.Ordinal))
				{
					if (user.IsAdministrator == true)
					{
						return Permissions.Administrator;
					}
					else
					{
						return user.PermissionsEnum;
					}
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Writes one audit row in the second store with time, user and action. Object ID and value
		/// are filled only for 'Label', 'LabelGroup' and 'Document'; any other objectType leaves
		/// them unset. obj must be of the type objectType names, because the cast result is
		/// dereferenced directly.
		/// </summary>
		private void Log(string action, string objectType, object obj)
		{
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				Log log = new Log();
				log.Time = DateTime.Now;
				log.Username = GetUserName();
				log.ObjectType = objectType;

				switch (objectType)
				{
					case "Label":
						var label = obj as Entities.Label;
						log.ObjectIdentity = label.ID;
						log.ObjectValue = label.Keyword;
						break;
					case "LabelGroup":
						var labelGroup = obj as Entities.LabelGroup;
						log.ObjectIdentity = labelGroup.ID;
						log.ObjectValue = labelGroup.Name;
						break;
					case "Document":
						var document = obj as Entities.Document;
						log.ObjectIdentity = document.ID;
						log.ObjectValue = document.FileName;
						break;
				}

				log.Action = action;
				context.Logs.AddObject(log);
				context.SaveChanges();
			}
		}

		#region IDocumentVersions Interface
		/// <summary>
		/// Copies each version row into the interface's DocumentVersion type, in the order the
		/// store returns them; an unknown ID gives an empty list.
		/// </summary>
		List<IDataAccess.DocumentVersion> IDocumentVersions.Get(Guid id)
		{
			var versions = new List<IDataAccess.DocumentVersion>();
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				var current = context.DocumentVersions.Where(v => v.ID == id);
				foreach (var dv in current)
				{
					versions.Add(new IDataAccess.DocumentVersion(){Version = dv.Version, CreatedBy = dv.CreatedBy, CreatedOn = dv.CreatedOn, FileName = dv.FileName, Notes = dv.Notes});
				}
			}
			return versions;
		}

		bool IDocumentVersions.IsEnabled()
		{
			return ServiceSettings.VersioningEnabled;
		}

		/// <summary>
		/// Rolls back by adding a new version rather than discarding later ones. Example: latest
		/// version 3 is 'a.doc', and version 1 is stored as 'a_1.doc'. Rolling back to 1 renames
		/// 'a.doc' to 'a_3.doc', copies 'a_1.doc' to 'a.doc', points version 3's row at 'a_3.doc',
		/// and adds a version 4 row pointing at 'a.doc'.
		/// </summary>
		void IDocumentVersions.MakeCurrent(Guid id, int version)
		{
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				//get the latest version
				var latestVersion = context.DocumentVersions.Where(d => d.ID == id).OrderByDescending(d => d.Version).First();
				// Single throws when the requested version does not exist, before any file is
				// touched.
				var selected = context.DocumentVersions.Single(d => d.ID == id && d.Version == version);

				//rename the current to a new version
				var latestFlatName = latestVersion.FileName;
				var latestPath = Path.Combine(_RepositoryDirectory, latestFlatName);
				var latestNewVersion = Path.GetFileNameWithoutExtension(latestVersion.FileName) + "_" + latestVersion.Version + Path.GetExtension(latestVersion.FileName);
				var latestNewVersionPath = Path.Combine(_RepositoryDirectory, latestNewVersion);
				File.Move(latestPath, latestNewVersionPath);

				//copy the new version
				var selectedPath = Path.Combine(_RepositoryDirectory, selected.FileName);
				File.Copy(selectedPath, latestPath);

				//update history
				latestVersion.FileName = latestNewVersion;
				var nextVersion = new DocumentVersion();
				nextVersion.ID = id;
				nextVersion.Version = latestVersion.Version+1;
				nextVersion.CreatedOn = DateTime.Now;
				nextVersion.CreatedBy = GetUserName();
				nextVersion.Notes = "Rolled back to version " + version;
				nextVersion.FileName = latestFlatName;
				context.DocumentVersions.AddObject(nextVersion);

				//save the changes
				context.SaveChanges();
			}
		}
		#endregion

		/// <summary>
		/// When true, GetUserName returns 'SYSTEM' without reading any message header.
		/// </summary>
		public bool IsSystemInstance { get; set; }

		#region IAuditLogs Interface
		/// <summary>
		/// Returns only Document entries for this ID, newest first; label and group entries are not
		/// included.
		/// </summary>
		List<AuditLog> IAuditLogs.Get(Guid id)
		{
			var versions = new List<AuditLog>();
			using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
			{
				var current = context.Logs.Where(l => l.ObjectType == "Document" && l.ObjectIdentity == id).OrderByDescending(l => l.Time);
				foreach (var al in current)
				{
					versions.Add(new AuditLog(){ID = al.ID, Time = al.Time, Username = al.Username, Action=al.Action});
				}
			}
			return versions;
		}

		bool IAuditLogs.IsEnabled()
		{
			// Always reports true, whereas version history depends on
			// ServiceSettings.VersioningEnabled.
			return true;
		}
		#endregion
	}
}
