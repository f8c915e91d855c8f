/*
 * Wraps one soft-deleted document record for a recycle-bin list and exposes its thumbnail,
 * deletion date, name and file name read-only. Open launches the stored file through the shell.
 * Delete, after a confirmation, removes the record and its version files for good. Restore clears
 * the deleted flag and queues search re-indexing. Delete and Restore reload the record by id in a
 * fresh database context, using the wrapped instance only for its id, and both then publish a
 * message asking the recycle bin to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Hangfire;
using priroRo.Organizer.OP.Backup;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;
using priroRo.Organizer.OP.Search;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class DeletedDocumentViewModel : PropertyChangedBase
    {
        #region Fields

        private Document _document;
        private IEventAggregator _eventAggregator;

        #endregion

        #region Constructors

        public DeletedDocumentViewModel(Document document)
        {
            // The aggregator is resolved from the IoC container, so the container must be set up
            // before any instance is constructed.
            _eventAggregator = IoC.Get<IEventAggregator>();
            _document = document;
        }

        #endregion

        #region Properties

        public byte[] Thumbnail 
        { 
            get 
            { 
                return _document.Thumbnail; 
            } 
        }

        public DateTime? DateDeleted 
        { 
            get 
            { 
                return _document.DateDeleted; 
            } 
        }

        public string Name
        {
            get
            {
                return _document.Name; 
            }
        }

        public string FileName
        {
            get
            {
                return _document.FileName;
            }
        }

        #endregion

        #region Methods

        public void Open()
        {
            // With UseShellExecute set, the operating system opens the file in its associated
            // application.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(App.Configuration.DocumentDirectoryPath, _document.FileName)) { UseShellExecute = true });     
        }

        public void Delete()
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to premanently delete this document?", "Delete File", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
            {
                using (var context = new priroRoOrganizerContext())
                {
                    // Single throws if no record matches the id, for example if another view
                    // already removed it.
                    var doc = context.Documents.Single(d => d.DocumentId == _document.DocumentId);

                    // Delete any version files
                    foreach (var version in context.DocumentVersions.Where(v => v.DocumentId == doc.DocumentId).ToList())
                    {
                        var file = System.IO.Path.Combine(App.Configuration.DocumentDirectoryPath, version.FileName);

                        // Version files already missing from the document directory are skipped.
                        if (System.IO.File.Exists(file))
                            System.IO.File.Delete(file);
                    }

                    // Then delete the document and saves
                    context.Documents.Remove(doc);
                    context.SaveChanges();
                }

                // Tells the recycle bin to refresh so the removed entry leaves the list.
                _eventAggregator.PublishOnUIThreadAsync(new RefreshRecycleBinMessage());
            }
        }

        public void Restore()
        {
            using (var context = new priroRoOrganizerContext())
            {
                var doc = context.Documents.Single(d => d.DocumentId == _document.DocumentId);

                doc.IsDeleted = false;
                doc.DateDeleted = null;

                // Saving first means the record is stored as not deleted before indexing is queued
                // with its id.
                context.SaveChanges();

                // Add to search index
                BackgroundJob.Enqueue(() => SearchIndexHelper.IndexDocument(doc.DocumentId));

                _eventAggregator.PublishOnUIThreadAsync(new RefreshRecycleBinMessage());
            }
        }

        #endregion
    }
}
