/*
 * Shows the documents flagged as deleted as a read-only list for the UI, with the most recently
 * deleted first. The list is loaded from the SQLite context the first time DeletedDocuments is
 * read and is then cached in a field. A RefreshRecycleBinMessage drops the cache and raises a
 * property change, so the next read queries the database again.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    /// <summary>
    /// ViewModel binds the UI components to the deleted documents.
    /// </summary>
    public class RecycleBinViewModel : Screen,
        IHandle<RefreshRecycleBinMessage>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null means the list is not loaded yet or was cleared by a refresh, and the getter fills
        /// it on demand.
        /// </summary>
        private ObservableCollection<DeletedDocumentViewModel> deletedDocuments;

        #endregion

        #region Constructor

        public RecycleBinViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Without this subscription HandleAsync would never receive refresh messages.
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer Recycle Bin";
        }
        #endregion

        #region Properties

        public ReadOnlyObservableCollection<DeletedDocumentViewModel> DeletedDocuments
        {
            get
            {
                if (deletedDocuments == null)
                {
                    deletedDocuments = new ObservableCollection<DeletedDocumentViewModel>();
                    using (var context = new priroRoOrganizerContext())
                    {
                        foreach (var item in context.Documents.Where(d => d.IsDeleted == true).OrderByDescending(d => d.DateDeleted))
                        {
                            // The thumbnail is kept in a file beside the document, not in the database.
                            item.AddDocumentThumbnail();
                            deletedDocuments.Add(new DeletedDocumentViewModel(item));
                        }
                    }
                }
                // Each read wraps the same cached collection in a new read-only view, so callers
                // cannot add or remove items.
                return new ReadOnlyObservableCollection<DeletedDocumentViewModel>(deletedDocuments);
            }
        }

        #endregion

        public async Task HandleAsync(RefreshRecycleBinMessage message, CancellationToken cancellationToken)
        {
            // Clearing the cache before the notification makes the bound view's re-read run a
            // fresh query.
            deletedDocuments = null;
            NotifyOfPropertyChange(() => DeletedDocuments);
        }
    }
}
