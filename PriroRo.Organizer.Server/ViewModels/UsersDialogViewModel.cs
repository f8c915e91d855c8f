/*
 * Backs the user management dialog. At construction it loads every user from the server database
 * into an observable list of UserViewModel objects. A UserDeletedEvent removes the matching entry
 * on the UI thread, and a confirmed add dialog inserts a new user. Each database operation opens
 * its own short-lived ServerDBContainer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static PriroRo.Organizer.IDataAccess.Events;
using PriroRo.Organizer.ServiceLibrary;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Commands;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.Server.ViewModels
{
    class UsersDialogViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<UserViewModel> users;

        #endregion Fields

        public UsersDialogViewModel()
        {
            this.users = new ObservableCollection<UserViewModel>();

            using (ServerDBContainer serverDBContainer = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                foreach (User user in serverDBContainer.Users)
                {
                    this.users.Add(new UserViewModel(user, false));
                }
            }

            // Delivered on the UI thread because the ObservableCollection is bound to the view and
            // must be changed there.
            EventAggregator.GetEvent<UserDeletedEvent>().Subscribe(OnUserDeleted, ThreadOption.UIThread);
        }

        /// <summary>
        /// Removes the entry only if this exact view model is in the list; otherwise nothing
        /// changes.
        /// </summary>
        public void OnUserDeleted(UserViewModel user)
        {
            this.users.Remove(user);
        }

        #region Properties

        /// <summary>
        /// Each read wraps the same list in a new read-only view, so additions and removals still
        /// show. The new modifier hides an inherited member of the same name.
        /// </summary>
        public new ReadOnlyObservableCollection<UserViewModel> Users
        {
            get
            {
                return new ReadOnlyObservableCollection<UserViewModel>(this.users);
            }
        }

        #endregion Properties

        #region Commands

        protected DelegateCommand addUserCommand;

        public ICommand AddUserCommand
        {
            get
            {
                if (this.addUserCommand == null)
                {
                    this.addUserCommand = new DelegateCommand(OnAddUser);
                }

                return this.addUserCommand;
            }
        }

        /// <summary>
        /// The context stays open while the modal dialog runs. Only on OK with an unused user name
        /// is the user added, linked to its labels and saved. SingleOrDefault throws if more than
        /// one existing user already has that name.
        /// </summary>
        private void OnAddUser()
        {
            using (ServerDBContainer serverDBContainer = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                User user = new User();
                UserViewModel viewModel = new UserViewModel(user, true);
                AddEditUser dialog = new AddEditUser();
                dialog.DataContext = viewModel;

                dialog.Owner = ApplicationHelper.GetActiveWindow();

                Boolean? dialogResult = dialog.ShowDialog();

                if (dialogResult == true)
                {
                    User existingUserWithSameName = serverDBContainer.Users.SingleOrDefault(existingUser => existingUser.Username == viewModel.UserName);
                    if (existingUserWithSameName == null)
                    {
                        serverDBContainer.AddToUsers(user);

                        if (viewModel.SelectedLabels.Count > 0)
                        {
                            foreach (LabelViewModel label in viewModel.SelectedLabels)
                            {
                                // Attaching marks each label as an existing row, so SaveChanges
                                // links it to the user instead of inserting it as a new tag.
                                serverDBContainer.Tags.Attach(label.Label);

                                user.Tags.Add(label.Label);
                            }
                        }

                        serverDBContainer.SaveChanges();

                        // Added to the visible list only after SaveChanges returns, so a failed
                        // save leaves the list unchanged.
                        this.users.Add(viewModel);
                    }
                    else
                    {
                        MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        #endregion Commands
    }
}
