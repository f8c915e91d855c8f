using PriroRo.Organizer.IDataAccess;
using Cloud = PriroRo.Organizer.CloudDataAccess;
using Enterprise = PriroRo.Organizer.EnterpriseDataAccess;
using OnPremise = PriroRo.Organizer.OnPremiseDataAccess;

namespace PriroRo.Organizer.Models
{
    public enum ServerKind
    {
        OnPremise,
        Enterprise,
        Cloud
    }

    /// <summary>
    /// The data the client works on, reached through the data-access library of the server it
    /// signed in to.
    /// </summary>
    public static class DataAccess
    {
        public static ServerKind Kind { get; private set; }
        public static ILabels Labels { get; private set; }
        public static ILabelGroups LabelGroups { get; private set; }
        public static IDocuments Documents { get; private set; }
        public static IUsers Users { get; private set; }
        public static IFiles Files { get; private set; }
        public static string UserName { get; private set; }
        public static string Password { get; private set; }

        /// <summary>
        /// Signs in to the server of that kind at the address (the cloud's address is its own) and,
        /// when that succeeds, works on its data from then on.
        /// </summary>
        public static bool Connect(ServerKind kind, string address, string userName, string password, out string errors)
        {
            errors = string.Empty;
            switch (kind)
            {
                case ServerKind.OnPremise:
                    OnPremise.ServiceReference.Address = address;
                    OnPremise.ServiceReference.UserName = userName;
                    OnPremise.ServiceReference.Password = password;
                    if (!OnPremise.ServiceReference.Login())
                        return false;
                    Use(new OnPremise.Labels(), new OnPremise.LabelGroups(), new OnPremise.Documents(), new OnPremise.Users(), new OnPremise.Files());
                    break;
                case ServerKind.Enterprise:
                    Enterprise.ServiceReference.Address = address;
                    Enterprise.ServiceReference.UserName = userName;
                    Enterprise.ServiceReference.Password = password;
                    if (!Enterprise.ServiceReference.CreateClient() || !Enterprise.ServiceReference.Login(out errors))
                        return false;
                    Use(new Enterprise.Labels(), new Enterprise.LabelGroups(), new Enterprise.Documents(), new Enterprise.Users(), new Enterprise.Files());
                    break;
                default:
                    Cloud.ServiceReference.UserName = userName;
                    Cloud.ServiceReference.Password = password;
                    if (!Cloud.ServiceReference.Login(out errors))
                        return false;
                    Use(new Cloud.Labels(), new Cloud.LabelGroups(), new Cloud.Documents(), new Cloud.Users(), new Cloud.Files());
                    break;
            }
            Kind = kind;
            UserName = userName;
            Password = password;
            return true;
        }

        private static void Use(ILabels labels, ILabelGroups labelGroups, IDocuments documents, IUsers users, IFiles files)
        {
            Labels = labels;
            LabelGroups = labelGroups;
            Documents = documents;
            Users = users;
            Files = files;
        }

        /// <summary>
        /// Ends the session with the server (the enterprise one keeps a session to log off).
        /// </summary>
        public static void Disconnect()
        {
            if (Kind == ServerKind.Enterprise)
                Enterprise.ServiceReference.LogOff();
        }
    }
}
