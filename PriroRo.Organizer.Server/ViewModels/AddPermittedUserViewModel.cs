/*
 * Lists every user row from the server database so one can be picked, with the first user
 * preselected. The list is filled once in the constructor through a short-lived context, so later
 * database changes are not seen.
 */
using System.Collections.ObjectModel;
using PriroRo.Organizer.ServiceLibrary;

namespace PriroRo.Organizer.Server.ViewModels
{
    internal class AddPermittedUserViewModel : ViewModelBase
    {
        private ObservableCollection<User> users;
        private User _SelectedUser;

        public AddPermittedUserViewModel()
        {
            users = new ObservableCollection<User>();
            using (var context = new ServerDBContainer(ServiceSettings.EntityConnectionStringEx))
            {
                foreach (var user in context.Users)
                {
                    users.Add(user);
                }

                // With no users in the database, SelectedUser stays null.
                if (users.Count > 0)
                {
                    _SelectedUser = users[0];
                }
            }
        }

        public ReadOnlyObservableCollection<User> Users { get { return new ReadOnlyObservableCollection<User>(users); } }
        public User SelectedUser { get { return _SelectedUser; } set { _SelectedUser = value; } }
    }
}
