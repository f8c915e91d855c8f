using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using priroRo.Organizer.OP.DAL;
using priroRo.Organizer.OP.Manager.Common.Utilities;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    [Log]
    public class UserViewModel: Screen, IHandle<LabelSelectionChangedMessage>
    {
        User _user;
        IEventAggregator _eventAggregator;

        public UserViewModel(User user)
        {
            DisplayName = "Edit priroRo Organizer User";
            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.Subscribe(this);
            _user = user;
        }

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
            get { return (_user.IsAdministrator == true) ? true : false; }
            set
            {
                _user.IsAdministrator = value;
                NotifyOfPropertyChange(() => IsAdministrator);
                NotifyOfPropertyChange(() => IsNotAdministrator);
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
            get { return (_user.Permissions & Permission.LabelAdd) == Permission.LabelAdd; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.LabelAdd;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.LabelAdd;
                }
            }
        }

        public bool LabelEdit
        {
            get { return (_user.Permissions & Permission.LabelEdit) == Permission.LabelEdit; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.LabelEdit;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.LabelEdit;
                }
            }
        }

        public bool LabelDelete
        {
            get { return (_user.Permissions & Permission.LabelDelete) == Permission.LabelDelete; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.LabelDelete;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.LabelDelete;
                }
            }
        }

        public bool DocumentAdd
        {
            get { return (_user.Permissions & Permission.DocumentAdd) == Permission.DocumentAdd; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.DocumentAdd;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.DocumentAdd;
                }
            }
        }

        public bool DocumentEdit
        {
            get { return (_user.Permissions & Permission.DocumentEdit) == Permission.DocumentEdit; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.DocumentEdit;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.DocumentEdit;
                }
            }
        }

        public bool DocumentDelete
        {
            get { return (_user.Permissions & Permission.DocumentDelete) == Permission.DocumentDelete; }
            set
            {
                if (value)
                {
                    _user.Permissions = _user.Permissions | Permission.DocumentDelete;
                }
                else
                {
                    _user.Permissions = _user.Permissions & ~Permission.DocumentDelete;
                }
            }
        }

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
                        foreach (Label label in context.Labels.Include("LabelGroup").Include("Users"))
                        {
                            LabelViewModel labelViewModel = new LabelViewModel(label);

                            if (label.Users.Count(u => u.Username == _user.Username) > 0)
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
                User user = context.Users.Include("Labels").SingleOrDefault(u => u.Username == this.UserName);
                if (user != null)
                {
                    UserViewModel userViewModel = new UserViewModel(user);
                    bool? result = IoC.Get<IWindowManager>().ShowDialog(userViewModel, "AddEditView");

                    if (result == true)
                    {
                        user.Labels.Clear();
                        foreach (LabelViewModel label in userViewModel.SelectedLabels)
                        {
                            Label dbLabel = context.Labels.Single(l => l.ID == label.Label.ID);
                            user.Labels.Add(dbLabel);
                        }

                        context.SaveChanges();

                        _user = user;
                        labels = null;
                        Refresh();
                    }
                }
            }
        }

        public void Handle(LabelSelectionChangedMessage message)
        {
            NotifyOfPropertyChange(() => SelectedLabels);
        }

        public void Save()
        {
            TryClose(true);
        }

        public bool CanSave
        {
            get
            {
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
                User user = context.Users.SingleOrDefault(u => u.Username == this.UserName);
                if (user != null)
                {
                    MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this user?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        context.Users.Remove(user);
                        context.SaveChanges();

                        _eventAggregator.PublishOnUIThread(new RefreshUsersMessage());
                    }
                }
            }
        }
    }
}
