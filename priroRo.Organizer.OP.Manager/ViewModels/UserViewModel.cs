/*
 * Backs the dialog for adding or editing a user. It wraps a User entity and exposes its name,
 * password, administrator flag and individual permission bits as bindable properties. It also
 * builds a checkable list of every stored label, with the user's existing labels already checked.
 * Both constructors subscribe to the event aggregator, so each LabelSelectionChangedMessage makes
 * the view recheck the selected labels and the document-restriction flag. EditUser reloads the
 * stored user, edits it in a second instance of this view model shown as "AddEditView", then
 * rebuilds its label links and saves. DeleteUser removes the stored user after a Yes/No
 * confirmation and publishes RefreshUsersMessage.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.SQLiteDAL;
using PostSharp.Patterns.Diagnostics;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    [Log]
    public class UserViewModel: Screen, IHandle<LabelSelectionChangedMessage>
    {
        /// <summary>
        /// The entity that every property getter and setter reads and writes directly; a successful
        /// EditUser swaps in the saved entity.
        /// </summary>
        User _user;
        IEventAggregator _eventAggregator;

        public UserViewModel(User user)
        {
            DisplayName = "Edit priroRo Organizer User";
            _eventAggregator = IoC.Get<IEventAggregator>();
            // Registers this instance so HandleAsync receives label selection messages; both
            // constructors do this.
            _eventAggregator.Subscribe(this);
            _user = user;
            IsExistingUser = true;
        }

        /// <summary>
        /// The user name is the key of the stored user: it is typed only for a new user.
        /// </summary>
        public bool IsExistingUser { get; private set; }

        /// <summary>
        /// Leaves IsExistingUser false and starts from a fresh User entity.
        /// </summary>
        public UserViewModel()
        {
            DisplayName = "New priroRo Organizer User";
            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.Subscribe(this);
            _user = new User();
        }

        public User User
        {
            get { return _user; }
        }

        public string UserName
        {
            get { return _user.Username; }
            set
            {
                _user.Username = value;
                // CanSave depends on both name and password, so each of their setters raises it to
                // re-enable or disable Save.
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public string Password
        {
            get { return _user.Password; }
            set
            {
                _user.Password = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public bool IsAdministrator
        {
            // Comparing with true turns any value other than true into false.
            get { return _user.IsAdministrator == true; }
            set
            {
                _user.IsAdministrator = value;
                NotifyOfPropertyChange(() => IsAdministrator);
                NotifyOfPropertyChange(() => IsNotAdministrator);
                // DocumentPermissionsRestricted depends on the administrator flag, so it is raised
                // along with the two flag properties.
                NotifyOfPropertyChange(() => DocumentPermissionsRestricted);
            }
        }

        public bool IsNotAdministrator
        {
            get { return !IsAdministrator; }
        }

        public Permission Permissions
        {
            get { return _user.Permissions; }
        }

        public bool LabelAdd
        {
            // Masks out one bit: with Permissions = Label_Add | Document_Edit, the AND leaves
            // Label_Add, so this returns true. The other permission getters use the same pattern.
            get { return (_user.Permissions & Permission.Label_Add) == Permission.Label_Add; }
            set
            {
                if (value)
                {
                    // OR sets this bit and AND with the complement clears it, leaving all other
                    // permission bits unchanged. These setters raise no change notification.
                    _user.Permissions = _user.Permissions | Permission.Label_Add;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Label_Add;
                }
            }
        }

        public bool LabelEdit
        {
            get { return (_user.Permissions & Permission.Label_Edit) == Permission.Label_Edit; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.Label_Edit;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Label_Edit;
                }
            }
        }

        public bool LabelDelete
        {
            get { return (_user.Permissions & Permission.Label_Delete) == Permission.Label_Delete; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.Label_Delete;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Label_Delete;
                }
            }
        }

        public bool DocumentAdd
        {
            get { return (_user.Permissions & Permission.Document_Add) == Permission.Document_Add; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.Document_Add;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Document_Add;
                }
            }
        }

        public bool DocumentEdit
        {
            get { return (_user.Permissions & Permission.Document_Edit) == Permission.Document_Edit; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.Document_Edit;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Document_Edit;
                }
            }
        }

        public bool DocumentDelete
        {
            get { return (_user.Permissions & Permission.Document_Delete) == Permission.Document_Delete; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.Document_Delete;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.Document_Delete;
                }
            }
        }

        /// <summary>
        /// True only for a non-administrator with at least one checked label; administrators are
        /// never restricted.
        /// </summary>
        public bool DocumentPermissionsRestricted
        {
            get
            {
                if (IsNotAdministrator)
                {
                    return (SelectedLabels.Count > 0);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Lazy cache filled on first read of Labels; setting it to null, as EditUser does, makes
        /// the next read reload from the database.
        /// </summary>
        BindableCollection<LabelViewModel> labels;
        public BindableCollection<LabelViewModel> Labels
        {
            get
            {
                if (labels == null)
                {
                    labels = new BindableCollection<LabelViewModel>();
                    using (priroRoOrganizerContext context = new priroRoOrganizerContext())
                    {
                        // Eager-loads each label's group and user links, so they can still be used
                        // after the context is disposed.
                        foreach (Label label in context.Labels.Include("LabelGroup").Include("UserLabels"))
                        {
                            LabelViewModel labelViewModel = new LabelViewModel(label);

                            // A label starts checked when any of its links carries the current
                            // user name. The check runs only when the cache is built, so later
                            // name changes don't re-mark labels.
                            if (label.UserLabels.Count(u => u.Username == _user.Username) > 0)
                            {
                                labelViewModel.IsCheckedExt = true;
                            }

                            labels.Add(labelViewModel);
                        }
                    }

                }

                return labels;
            }
        }

        /// <summary>
        /// Rebuilt on every read from the current checkbox states, returning a new list each time.
        /// </summary>
        public List<LabelViewModel> SelectedLabels
        {
            get
            {
                List<LabelViewModel> selectedLabels = new List<LabelViewModel>();
                foreach (LabelViewModel label in Labels)
                {
                    if (label.IsCheckedExt)
                    {
                        selectedLabels.Add(label);
                    }
                }

                return selectedLabels;
            }
        }

        public void EditUser()
        {
            using (priroRoOrganizerContext context = new priroRoOrganizerContext())
            {
                // Finds the stored user by the current name, with its label links loaded so that
                // Clear can remove them.
                User user = context.Users.Include("UserLabels").SingleOrDefault(u => u.Username == this.UserName);
                if (user != null)
                {
                    UserViewModel userViewModel = new UserViewModel(user);
                    // The nested view model's setters write straight into this tracked entity, so
                    // name, password and permission edits are already pending when SaveChanges
                    // runs.
                    bool? result = IoC.Get<IWindowManager>().ShowDialog(userViewModel, "AddEditView");

                    if (result == true)
                    {
                        // Label links are replaced wholesale: cleared, then rebuilt from the
                        // labels checked in the dialog.
                        user.UserLabels.Clear();
                        foreach (LabelViewModel label in userViewModel.SelectedLabels)
                        {
                            // Loads the label again by id from this context, because the
                            // LabelViewModel's label came from a different, disposed context.
                            // Single throws if the label no longer exists.
                            Label dbLabel = context.Labels.Single(l => l.LabelId == label.Label.LabelId);
                            user.UserLabels.Add(new UserLabels { User = user, Label = dbLabel });
                        }

                        context.SaveChanges();

                        // Takes over the saved entity and drops the label cache. Refresh then
                        // raises a change for every property, so bindings reread and Labels
                        // reloads.
                        _user = user;
                        labels = null;
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to every such message, whoever sent it. No work is awaited, so it finishes
        /// synchronously.
        /// </summary>
        public async Task HandleAsync(LabelSelectionChangedMessage message, CancellationToken cancellationToken)
        {
            NotifyOfPropertyChange(() => SelectedLabels);
            NotifyOfPropertyChange(() => DocumentPermissionsRestricted);
        }

        public void Save()
        {
            // Closing with true makes ShowDialog return true, which EditUser checks before saving.
            // The returned task is not awaited.
            TryCloseAsync(true);
        }

        public bool CanSave
        {
            get
            {
                // Both name and password must contain a non-whitespace character.
                if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
                {
                    return true;
                }

                return false;
            }
        }

        public void DeleteUser()
        {
            using (priroRoOrganizerContext context = new priroRoOrganizerContext())
            {
                // Does nothing unless a user with the current name is stored.
                User user = context.Users.SingleOrDefault(u => u.Username == this.UserName);
                if (user != null)
                {
                    MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this user?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        context.Users.Remove(user);
                        context.SaveChanges();

                        // Published after the delete so that subscribers learn the set of stored
                        // users has changed.
                        _eventAggregator.PublishOnUIThreadAsync(new RefreshUsersMessage());
                    }
                }
            }
        }
    }
}
