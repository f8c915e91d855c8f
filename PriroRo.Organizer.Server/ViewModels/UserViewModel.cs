using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;
using PriroRo.Organizer.ServiceLibrary;
using PriroRo.Organizer.Server.Commands;
using static PriroRo.Organizer.IDataAccess.Events;

namespace PriroRo.Organizer.Server.ViewModels
{
    /// <summary>
    /// Published when a user has been deleted from the database.
    /// </summary>
    public class UserDeletedEvent : CompositePresentationEvent<UserViewModel>
    {
    }

    /// <summary>
    /// A server user in the Users dialog and the Add user window: name, password, administrator
    /// flag and the labels whose documents the user does not see.
    /// </summary>
    public class UserViewModel : ViewModelBase
    {
        private readonly User user;
        private DelegateCommand deleteUserCommand;

        public UserViewModel(User user, bool isNew)
        {
            this.user = user;
            if (isNew)
            {
                using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
                    Labels = context.Tags.ToList().Select(tag => new LabelViewModel(tag)).ToList();
            }
        }

        public string UserName
        {
            get { return user.Username; }
            set { user.Username = value; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return user.Password; }
            set { user.Password = value; OnPropertyChanged("Password"); }
        }

        public bool IsAdministrator
        {
            get { return user.IsAdministrator == true; }
            set { user.IsAdministrator = value; OnPropertyChanged("IsAdministrator"); }
        }

        /// <summary>
        /// Every label, to choose from when a user is added.
        /// </summary>
        public List<LabelViewModel> Labels { get; private set; }

        public List<LabelViewModel> SelectedLabels
        {
            get { return Labels == null ? new List<LabelViewModel>() : Labels.Where(label => label.IsCheckedExt).ToList(); }
        }

        public ICommand DeleteUserCommand
        {
            get { return deleteUserCommand ?? (deleteUserCommand = new DelegateCommand(OnDeleteUser)); }
        }

        private void OnDeleteUser()
        {
            using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                context.DeleteObject(context.Users.Single(u => u.Username == user.Username));
                context.SaveChanges();
            }
            EventAggregator.GetEvent<UserDeletedEvent>().Publish(this);
        }
    }
}
