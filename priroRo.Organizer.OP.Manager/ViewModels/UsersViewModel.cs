/*
 * Shows the users stored in the SQLite context and lets the operator add one through a dialog.
 * Users builds its backing collection from the database on first read. AddUser saves a new user
 * with its selected labels and then publishes a RefreshUsersMessage. This same view model handles
 * that message by dropping the cached collection and raising a change for Users, so the next read
 * reloads from the database.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class UsersViewModel : Screen, IHandle<RefreshUsersMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        IWindowManager _windowManager;

        public UsersViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            // Subscribing here is what lets HandleAsync receive the RefreshUsersMessage that
            // AddUser publishes.
            _eventAggregator.Subscribe(this);
            DisplayName = "priroRo Organizer Users";
        }

        ObservableCollection<UserViewModel> users;

        /// <summary>
        /// Gets a read-only observable collection of user view models.
        /// </summary>
        public ReadOnlyObservableCollection<UserViewModel> Users
        {
            get
            {
                if (users == null)
                {
                    users = new ObservableCollection<UserViewModel>();
                    using (var ctx = new priroRoOrganizerContext())
                        foreach (User user in ctx.Users)
                            users.Add(new UserViewModel(user));
                }

                // A new read-only wrapper is returned on every get, but all of them share the
                // cached users list until HandleAsync clears it.
                return new ReadOnlyObservableCollection<UserViewModel>(users);
            }
        }

        public void AddUser()
        {
            var viewModel = new UserViewModel();
            var result = _windowManager.ShowDialog(viewModel, "AddEditView");
            // ShowDialog returns a nullable bool. Only an explicit true leads to saving; false or
            // null does nothing.
            if (result != null && result == true)
            {
                using (var ctx = new priroRoOrganizerContext())
                {
                    // A duplicate username is rejected before anything is added to the context.
                    if (ctx.Users.SingleOrDefault(u => u.Username == viewModel.UserName) == null)
                    {
                        ctx.Users.Add(viewModel.User);
                        if (viewModel.SelectedLabels.Count > 0)
                        {
                            foreach (var label in viewModel.SelectedLabels)
                            {
                                // Each label is fetched by id from this context so that the link
                                // refers to an entity tracked by ctx. Single throws if no label
                                // with that id exists.
                                var labelEntity = ctx.Labels.Where(l => l.LabelId == label.Label.LabelId).Single();
                                viewModel.User.UserLabels.Add(new UserLabels { User = viewModel.User, Label = labelEntity });
                            }
                        }
                        ctx.SaveChanges();
                        _eventAggregator.PublishOnUIThreadAsync(new RefreshUsersMessage());
                    }
                    else
                        MessageBox.Show("Username already exists. Cannot create two users with the same username.", "Error creating user", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public async Task HandleAsync(RefreshUsersMessage message, CancellationToken cancellationToken)
        {
            users = null;
            NotifyOfPropertyChange(() => Users);
        }
    }
}
