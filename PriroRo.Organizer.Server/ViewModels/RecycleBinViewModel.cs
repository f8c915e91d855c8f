/*
 * Drives a recycle-bin view of documents flagged as deleted, letting the user restore them, delete
 * them permanently or empty the bin. The deleted list is loaded lazily from the database and
 * cached in a field; each command that changes data clears that cache and raises a change notice
 * for DeletedDocuments, so the next read queries again. The selection reported by the view is
 * copied into a private list, which the restore and delete commands act on. Permanent deletion
 * removes a document's version files from disk, then its version rows, then the document row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.ServiceLibrary;
using System.Windows.Input;
using System.Collections.ObjectModel;
using PriroRo.Organizer.Server.Commands;
using System.Windows;
using System.Collections;
using System.IO;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;

namespace PriroRo.Organizer.Server.ViewModels
{
    public class RecycleBinViewModel : ViewModelBase
    {
        /// <summary>
        /// Cache behind DeletedDocuments; null means the next get reloads from the database.
        /// </summary>
        private ObservableCollection<Document> deletedDocuments;
        /// <summary>
        /// Snapshot of the view's current selection, refilled on every SelectionChangedCommand
        /// call.
        /// </summary>
        private List<Document> _selectedDocuments;
        private DelegateCommand restoreCommand;
        private DelegateCommand refreshCommand;
        private DelegateCommand deleteCommand;
        private DelegateCommand emptyCommand;
        public RelayCommand<IList> SelectionChangedCommand { get; private set; }

        public RecycleBinViewModel()
        {
            _selectedDocuments = new List<Document>();
            SelectionChangedCommand = new RelayCommand<IList>(e => OnSelectedItemsChanged(e));
        }

        /// <summary>
        /// Reading DeletedDocuments here triggers the database load on the first check.
        /// </summary>
        private bool CanEmpty()
        {
            return DeletedDocuments.Count > 0;
        }

        private bool CanDelete()
        {
            return _selectedDocuments.Count > 0;
        }

        /// <summary>
        /// Replaces rather than appends, so the list mirrors the latest selection; each item is
        /// cast to Document, so any other item type throws during the loop.
        /// </summary>
        private void OnSelectedItemsChanged(IList items)
        {
            _selectedDocuments.Clear();
            foreach (Document item in items)
            {
                _selectedDocuments.Add(item);
            }
        }

        public ReadOnlyObservableCollection<Document> DeletedDocuments
        {
            get
            {
                if (deletedDocuments == null)
                {
                    deletedDocuments = new ObservableCollection<Document>();
                    using (var dbo = new PriroRoDBEntities(ServiceSettings.EntityConnectionString))
                    {
                        // Only rows whose IsDeleted is true are shown, most recently deleted
                        // first; the entities are added to the cache and outlive the disposed
                        // context.
                        foreach(var doc in dbo.Documents.Where(x => x.IsDeleted != null && x.IsDeleted == true).OrderByDescending(x=>x.DateDeleted))
                        {
                            deletedDocuments.Add(doc);
                        }
                    }
                }
                // A new read-only wrapper is built on every get over the same cached collection,
                // so repeated reads do not query again while the cache is set.
                return new ReadOnlyObservableCollection<Document>(deletedDocuments);
            }
        }

        public ICommand RestoreCommand
        {
            get
            {
                if (restoreCommand == null)
                {
                    restoreCommand = new DelegateCommand(OnRestore, CanRestore);
                }
                return restoreCommand;
            }
        }

        private void OnRestore()
        {
            // Fills a blank LocalPath from application settings before the service is used.
            if (string.IsNullOrWhiteSpace(ServiceSettings.LocalPath))
            {
                ServiceSettings.LocalPath = Properties.Settings.Default.LocalPath;
            }

            using (var dbo = new PriroRoDBEntities(ServiceSettings.EntityConnectionString))
            {
                foreach (var doc in _selectedDocuments)
                {
                    // Single throws if no row, or more than one row, has this ID.
                    var _doc = dbo.Documents.Single(x => x.ID == doc.ID);                    
                    _doc.IsDeleted = false;
                    _doc.DateDeleted = null;
                }                
                // One save commits the restore flags for the whole selection together.
                dbo.SaveChanges();
            }

            // Add search index on restore, once the restore flags are saved.
            var documentService = new Organizer.ServiceLibrary.priroRoService();
            // Indexing runs only after the save succeeds, so an exception during the save leaves
            // nothing indexed.
            foreach (var doc in _selectedDocuments)
                documentService.AddSearchIndex(doc.ID);

            // Clearing the cache and raising the notice makes the bound list reload without the
            // restored items.
            deletedDocuments = null;
            OnPropertyChanged("DeletedDocuments");
        }

        private bool CanRestore()
        {
            return _selectedDocuments.Count > 0;
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new DelegateCommand(OnRefresh);
                }
                return refreshCommand;
            }
        }

        private void OnRefresh()
        {
            deletedDocuments = null;
            OnPropertyChanged("DeletedDocuments");
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new DelegateCommand(OnDelete, CanDelete);
                }
                return deleteCommand;
            }
        }

        private void OnDelete()
        {
            // The prompt text and caption switch between single-item wording and wording that
            // includes the count, e.g. 3 selected items show "3" in both.
            if (MessageBox.Show("คุณต้องการลบเอกสาร" + (_selectedDocuments.Count == 1 ? "นี้" : "ทั้ง " + _selectedDocuments.Count + " รายการ") + "ใช่หรือไม่?", _selectedDocuments.Count == 1 ? "ลบเอกสารนี้ถาวร" : "ลบเอกสารทั้งหมด ใน " + _selectedDocuments.Count + " รายการ", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                foreach (var doc in _selectedDocuments)
                {
                    DeleteDocument(doc);
                }

                deletedDocuments = null;
                OnPropertyChanged("DeletedDocuments");
            }
        }

        /// <summary>
        /// Each call opens its own contexts, so documents are removed one at a time and earlier
        /// deletions stay committed if a later one fails.
        /// </summary>
        private void DeleteDocument(Document doc)
        {
            using (var dbo = new PriroRoDBEntities(ServiceSettings.EntityConnectionString))
            {
                var _doc = dbo.Documents.Single(x => x.ID == doc.ID);
                 
                // delete from file system
                using (var confdbo = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
                {
                    var docVersions = confdbo.DocumentVersions.Where(x => x.ID == doc.ID);
                    foreach (var version in docVersions.ToList())
                    {
                        // Files are resolved against the application setting LocalPath, not
                        // ServiceSettings.LocalPath.
                        var localpath = Path.Combine(Properties.Settings.Default.LocalPath, version.FileName);
                        if (File.Exists(localpath))
                        {
                            // An exception from File.Delete propagates before the version row is
                            // removed, leaving that row in place.
                            File.Delete(localpath);                            
                        }
                        confdbo.DocumentVersions.DeleteObject(version);
                        // Saving inside the loop commits each version removal as soon as its file
                        // is gone.
                        confdbo.SaveChanges();
                    }                    
                }

                // The document row is removed only after all its version rows and files are
                // handled.
                dbo.Documents.DeleteObject(_doc);
                dbo.SaveChanges();                
            }
        }

        public ICommand EmptyCommand
        {
            get
            {
                if (emptyCommand == null)
                {
                    emptyCommand = new DelegateCommand(OnEmpty, CanEmpty);
                }
                return emptyCommand;
            }
        }

        private void OnEmpty()
        {            
            // DeletedDocuments is read several times here; after the first load each read reuses
            // the cached collection.
            if (MessageBox.Show("คุณต้องการลบเอกสาร" + (DeletedDocuments.Count == 1 ? "นี้" : "ทั้ง " + DeletedDocuments.Count + " รายการ") + "ใช่หรือไม่?", DeletedDocuments.Count == 1 ? "ลบเอกสารนี้ถาวร" : "ลบเอกสารทั้งหมด ใน " + DeletedDocuments.Count + " รายการ", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // Iterates the cached set of every document in the bin, independent of the current
                // selection.
                foreach (var doc in DeletedDocuments)
                {
                    DeleteDocument(doc);
                }

                deletedDocuments = null;
                OnPropertyChanged("DeletedDocuments");
            }
        }
    }
}
