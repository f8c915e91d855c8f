/*
 * Runs a background loop that scans each configured folder monitor's directory and imports
 * eligible files as documents, pausing ten seconds between passes. Each chosen file, with any
 * same-named .pdf beside it used as comment text, is moved into the processing folder and passed
 * to ImportFile. ImportFile copies or converts the file into the document store, uploads it, makes
 * a thumbnail and inserts the document record. After that the files are backed up or deleted on
 * success, moved back on a false result, or moved to the error folder on an exception. The
 * add-document permission is re-checked before each pass and before each file, and each monitor's
 * outcome is written to its repository entry and saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using PriroRo.Organizer.Models;
using NLog;

namespace PriroRo.Organizer.Code
{
    internal static class FolderMonitor
    {
        /// <summary>
        /// Taken from the separate LogFactory in FolderMonitorLogManager, so this output follows
        /// that factory's own configuration file.
        /// </summary>
        private static readonly Logger logger = FolderMonitorLogManager.Instance.GetLogger("Default");

        /// <summary>
        /// Starts the loop only if EvaluatePermissions.DocumentAdd is true at the moment of the
        /// call; otherwise nothing starts and nothing retries later. The method returns at once
        /// either way.
        /// </summary>
        public static void FolderMonitorStart()
        {
            if (EvaluatePermissions.DocumentAdd)
            {
                // LongRunning asks the scheduler for a dedicated thread, because this loop never
                // ends and spends most of its time sleeping.
                Task.Factory.StartNew(() =>
                {
                    while (true) // don't want to stop when any Document Add issues.
                    {

                        // The permission is queried again on every pass, so a revoked permission
                        // pauses imports without ending the loop. A failed query counts as not
                        // permitted.
                        if (!IsUserPermittedToAddDocuments())
                        {
                            logger.Error("User not permitted to add Document.");
                        }
                        else
                        {
                            var repo = FolderMonitorRepository.Instance;
                            foreach (var f in repo.FolderMonitors)
                            {
                                try
                                {
                                    ImportFromDirectory(f.FolderPath, f);
                                    // The entry is looked up again by ID in the repository, and is
                                    // only updated and saved if it is still there.
                                    var fromMem = repo.FolderMonitors.SingleOrDefault(fm => fm.ID == f.ID);
                                    if (fromMem != null)
                                    {
                                        fromMem.LastSuccessfulRun = DateTime.Now;
                                        fromMem.LastError = string.Empty;
                                        repo.Save(false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one monitor, including a per-file error
                                    // rethrown by ImportFromDirectory, is logged and stored as
                                    // LastError, and the loop moves on to the next monitor. Files
                                    // handled before the error stay handled, and the rest wait for
                                    // the next pass.
                                    logger.Warn("An error occured during a run for FolderMonitor " + f.Name + ". Error: " + ex);
                                    var fromMem = repo.FolderMonitors.SingleOrDefault(fm => fm.ID == f.ID);
                                    if (fromMem != null)
                                    {
                                        fromMem.LastError = ex.Message;
                                        repo.Save(false);
                                    }
                                }
                            }
                        }
                        Thread.Sleep(10000);
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ContinueWith(t =>
                {
                    // Runs only when the task faults, which takes an exception thrown outside the
                    // per-monitor try, for example while enumerating the monitors or saving inside
                    // the catch block. t.Exception is an AggregateException, and InnerException is
                    // the first underlying error.
                    logger.Error("Loop exited because of " + t.Exception.InnerException);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Recurses into non-hidden subfolders first, depth-first, and only then handles this
        /// folder's own files. Any exception propagates and abandons the rest of the tree for this
        /// pass. A lost permission returns only from the current level, so the parent level still
        /// goes on to its own files after checking again.
        /// </summary>
        private static void ImportFromDirectory(string path, FolderMonitorEntity f)
        {
            if (f.IncludeSubFolders)
            {
                foreach (var folder in Directory.GetDirectories(path))
                {
                    var di = new DirectoryInfo(folder);
                    // ignore hidden folders
                    if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        ImportFromDirectory(folder, f);
                    }
                }
            }
            // The list is split on ";" with empty entries dropped, so ".jpg;.tif;" becomes
            // [".jpg", ".tif"]. Entries are compared with the lowercased Path.GetExtension, which
            // includes the dot, so they must be lowercase with a leading dot to match. A null or
            // empty list accepts every file.
            var extensions = f.OnlyFilesWithExtensions == null ? new string[0] : f.OnlyFilesWithExtensions.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var file in Directory.EnumerateFiles(path).Where(file => extensions.Length == 0 || extensions.Contains(Path.GetExtension(file).ToLower())))
            {
                // A file is skipped if it is hidden, if it is a .pdf (those serve as index files
                // for a same-named document), or if it was written within the last minute. That
                // way a file still being copied waits; one written 30 seconds ago is picked up on
                // a later pass.
                var fi = new FileInfo(file);
                // ignore hidden files
                if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && fi.Extension.ToLower() != ".pdf" 
                    && (DateTime.Now - fi.LastWriteTime) > TimeSpan.FromMinutes(1))
                {
                    logger.Info("Importing From Folder Monitor: " + f.Name);
                    logger.Info("File to Import: " + file);
                    logger.Info("Moving files to Processing Folder");

                    // Checked per file because earlier imports can take a while. Returning here
                    // leaves the rest of this directory for the next pass.
                    if (!IsUserPermittedToAddDocuments())
                    {
                        logger.Error("User not permitted to add Document.");
                        return;
                    }

                    // if the file can't be moved, this should fail
                    var fileProcessingPath = Path.Combine(ApplicationHelper.FolderMonitorProcessingPath, Path.GetFileName(file));
                    logger.Info("Moving File to ");
                    // File.Move throws if the destination exists, so a leftover file with the same
                    // name in the processing folder is deleted first and replaced.
                    if (File.Exists(fileProcessingPath)) File.Delete(fileProcessingPath);
                    File.Move(file, fileProcessingPath);

                    // The index file is the same base name with a .pdf extension in the same
                    // folder: C:\in\scan1.tif pairs with C:\in\scan1.pdf. When none exists, the
                    // processing path becomes null, and every later step checks for that.
                    var oldIndexFilePath = Path.Combine(fi.DirectoryName, Path.GetFileNameWithoutExtension(file) + ".pdf");
                    var processingIndexFilePath = Path.Combine(ApplicationHelper.FolderMonitorProcessingPath, Path.GetFileName(oldIndexFilePath));

                    if (!File.Exists(oldIndexFilePath))
                        processingIndexFilePath = null;
                    else
                    {
                        logger.Info("Moving Index File to ");
                        if (File.Exists(processingIndexFilePath)) File.Delete(processingIndexFilePath);
                        File.Move(oldIndexFilePath, processingIndexFilePath);
                    }
                    try
                    {
                        logger.Info("Importing file.");
                        // A true result leads to backup or deletion. A false result moves both
                        // files back to where they were found, so the next pass retries them. An
                        // exception sends them to the error folder.
                        if (ImportFile(fileProcessingPath, processingIndexFilePath, f))
                        {
                            logger.Info("Post-import");
                            // move to backup folder after import.
                            if (!f.DeleteFilesAfterImport)
                            {
                                var newFileName = Path.Combine(f.BackupFolderPath, Path.GetFileName(fileProcessingPath));
                                // On a name clash the counter is appended: if report.tif and
                                // report_1.tif are already in the backup folder, the file becomes
                                // report_2.tif.
                                var i = 1;

                                while (File.Exists(newFileName))
                                {
                                    newFileName = Path.Combine(f.BackupFolderPath, Path.GetFileNameWithoutExtension(fileProcessingPath)
                                                                                   + "_" + i + Path.GetExtension(fileProcessingPath));
                                    i++;
                                }
                                logger.Info("Moving file to backup path: " + newFileName);
                                File.Move(fileProcessingPath, newFileName);
                                // index file
                                if (!string.IsNullOrWhiteSpace(processingIndexFilePath))
                                {
                                    // The index file takes the document's final backup base name,
                                    // so report_2.tif keeps its comments in report_2.pdf.
                                    var newIndexFileName = Path.Combine(f.BackupFolderPath, Path.GetFileNameWithoutExtension(newFileName) + ".pdf");
                                    logger.Info("Moving index file to backup path: " + newIndexFileName);
                                    File.Move(processingIndexFilePath, newIndexFileName);
                                }
                            }
                            else
                            {
                                logger.Info("Deleting file after import: " + fileProcessingPath);
                                File.Delete(fileProcessingPath);
                                if (!string.IsNullOrWhiteSpace(processingIndexFilePath))
                                {
                                    logger.Info("Deleting index file after import: " + processingIndexFilePath);
                                    File.Delete(processingIndexFilePath);
                                }
                            }
                        }
                        else
                        {
                            logger.Info("Problem occured during import, moving things so it could try again.");
                            File.Move(fileProcessingPath, file);
                            if (!string.IsNullOrWhiteSpace(processingIndexFilePath))
                                File.Move(processingIndexFilePath, oldIndexFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rejected files keep their names in the error folder. Rethrowing
                        // afterwards stops this monitor's run and lets the loop record LastError.
                        logger.Error("File Import to Database Failed! Moving to Rejected Files. Reason: " + ex.Message);
                        // move any rejected documents to Rejected Files folder for resolution!
                        var fileRejectedPath = Path.Combine(ApplicationHelper.FolderMonitorErrorPath, Path.GetFileName(fileProcessingPath));
                        logger.Info("Moving file to backup path: " + fileRejectedPath);
                        File.Move(fileProcessingPath, fileRejectedPath);
                        // index file
                        if (!string.IsNullOrWhiteSpace(processingIndexFilePath))
                        {
                            var indexRejectedPath = Path.Combine(ApplicationHelper.FolderMonitorErrorPath, Path.GetFileName(processingIndexFilePath));
                            logger.Info("Moving index file to backup path: " + indexRejectedPath);
                            File.Move(processingIndexFilePath, indexRejectedPath);
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the current credentials' permission flags include Document_Add.
        /// Any exception from the lookup gives false.
        /// </summary>
        private static bool IsUserPermittedToAddDocuments()
        {
            try
            {
                if ((DataAccess.Users.GetPermissions(DataAccess.UserName, DataAccess.Password) & Permissions.Document_Add) ==
                    Permissions.Document_Add)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns false when the upload fails with FileUploadFailedException or no thumbnail can
        /// be made; any other exception propagates to the caller. Labels are added only after the
        /// document row is inserted, because they reference doc.ID.
        /// </summary>
        public static bool ImportFile(string filename, string indexFileName, FolderMonitorEntity f)
        {
            var storageFileName = ApplicationHelper.GenerateDocumentStorageName();
            // The two parts are joined by plain concatenation, so DocumentStorePath must already
            // end with a directory separator.
            var destinationFileName = ApplicationHelper.DocumentStorePath + storageFileName;

            if (f.PerformOcr)
            {
                if (ApplicationHelper.FileIsPdfFormat(filename) || ApplicationHelper.FileIsPictureFormat(filename))
                {
                    logger.Info("Extracting pages from file passed by Folder Monitor.");
                    // The page files returned here exist only to build the PDF, and each is
                    // deleted once the PDF has been written.
                    var tempAll = ApplicationHelper.ExtractPages(filename, f.AutoDeskew);

                    // Both names get .pdf whatever the source format, so an imported .jpg is
                    // stored as a .pdf.
                    storageFileName += ".pdf";
                    destinationFileName += ".pdf";

                    logger.Info("Creating PDF Document so OCR can be done.");
                    PdfLibrary.CreatePdfDocument(destinationFileName, tempAll.ToArray(), true);
                    foreach (var file in tempAll)
                        ApplicationHelper.DeleteNoException(file);
                }
                else
                {
                    storageFileName += Path.GetExtension(filename);
                    destinationFileName += Path.GetExtension(filename);
                    logger.Info("Copying file to Shared Repository.");
                    File.Copy(filename, destinationFileName);

                    File.SetAttributes(destinationFileName, FileAttributes.Normal);    //Make the file non-read-only
                }
            }
            else
            {
                storageFileName += Path.GetExtension(filename);
                destinationFileName += Path.GetExtension(filename);
                logger.Info("Copying file to Shared Repository.");
                File.Copy(filename, destinationFileName);

                File.SetAttributes(destinationFileName, FileAttributes.Normal);    //Make the file non-read-only
            }

            logger.Info("Uploading file to server: " + storageFileName);
            logger.Info("Uploading file with short loacal name of " + storageFileName);

            try
            {
                // Only this exception type becomes a false result; other upload errors reach
                // ImportFromDirectory and send the files to the error folder.
                ApplicationHelper.UploadFileToServer(destinationFileName, storageFileName);
            }
            catch (FileUploadFailedException e)
            {
                logger.Error(e.Message);
                return false;
            }
            //Create the thumbnail
            logger.Info("Getting thumbnail.");
            var docThumbnail = ApplicationHelper.GetFileThumbnail(destinationFileName);
            if (docThumbnail == null)
            {
                logger.Error("File was not uploaded as a thumbnail couldn't be created.");
                return false;
            }

            logger.Info("Upload Successful. Now inserting into the database.");
            var doc = new Document();
            doc.ID = Guid.NewGuid();
            // PriroRoID is derived from the new Guid, so both identifiers belong to the same
            // document.
            doc.PriroRoID = ApplicationHelper.GetPriroroIdFromGuid(doc.ID);
            doc.FileName = storageFileName;
            doc.DateImported = ApplicationHelper.GetDateToUseDuringImport(filename);
            doc.Name = ApplicationHelper.GetDocumentName(Path.GetFileName(filename));
            doc.Thumbnail = docThumbnail;
            if (!string.IsNullOrWhiteSpace(f.Comment))
                doc.Comments = f.Comment;
            // When an index file exists, its full text replaces the monitor's default comment.
            if (!string.IsNullOrWhiteSpace(indexFileName))
                doc.Comments = File.ReadAllText(indexFileName);

            logger.Info("Calling stored procedure to insert Document.");
            DataAccess.Documents.Insert(doc);
            foreach (var label in f.Labels)
                DataAccess.Documents.AddLabel(doc.ID, label);
            logger.Info("Success.");
            return true;
        }
    }
}
