/*
 * Shows a progress dialog while every stored document is queued for search indexing. Activation
 * starts DoWork on a thread-pool task without awaiting it, so the screen opens at once. DoWork
 * sets MaximumProgress to the document count and raises CurrentProgress once for each queued
 * Hangfire job. It then publishes a refresh message on the UI thread and closes the screen.
 */
namespace priroRo.Organizer.OP.Manager.ViewModels
{
    #region using Directives

    using System.Threading;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using SQLiteDAL;
    using Events;
    using Hangfire;
    using Search;

    #endregion

    /// <summary>
    ///   Screen that handles the progress bar for rebuilding the search index
    /// </summary>
    public class RebuildSearchIndexViewModel : Screen
    {
        private IEventAggregator _eventAggregator;
        private int _maximumProgress;
        private int _currentProgress;

        public RebuildSearchIndexViewModel(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;

            this.DisplayName = "Search Index Rebuild";
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Task.Run(() => this.DoWork());

            await base.OnActivateAsync(cancellationToken);
        }

        public int MaximumProgress
        {
            get { return this._maximumProgress; }
            set
            {
                this._maximumProgress = value;
                // Raises change notification so a bound progress bar updates; DoWork calls this
                // setter from a background thread.
                NotifyOfPropertyChange(() => this.MaximumProgress);
            }
        }

        public int CurrentProgress
        {
            get { return this._currentProgress; }
            set
            {
                this._currentProgress = value;
                NotifyOfPropertyChange(() => this.CurrentProgress);
            }
        }

        #region Private Methods

        /// <summary>
        /// Does the work of rebuilding the search index
        /// </summary>
        private void DoWork()
        {
            using (var context = new priroRoOrganizerContext())
            {
                this.MaximumProgress = context.Documents.Count();

                foreach (var doc in context.Documents.ToList())
                {
                    // Only the document id goes into the queued call; the indexing itself runs
                    // later as a background job, not inside this loop.
                    BackgroundJob.Enqueue(() => SearchIndexHelper.IndexDocument(doc.DocumentId));
                    this.CurrentProgress++;
                }

                // Sent once all jobs are queued, which may be before any of them has run.
                this._eventAggregator.PublishOnUIThreadAsync(new RefreshSearchIndexMessage());
                this.TryCloseAsync(true);
            }
        }

        #endregion
    }
}
