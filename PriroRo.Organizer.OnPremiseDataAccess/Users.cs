using System.Net;
using PriroRo.Organizer.IDataAccess;
using EasyHttp.Infrastructure;
using LazyCache;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public class Users : IUsers
    {
        public virtual Permissions? GetPermissions(string userName, string password)
        {
            try
            {
                // The arguments are not sent; the server identifies the user by the token header.
                return ServiceReference.EasyHttpClient.Get("/auth/permissions").Deserialize<Permissions>();
            }
            catch (HttpException e)
            {
                // The server answers 401 for a user it does not know, a failed sign-in.
                if (e.StatusCode == HttpStatusCode.NotFound || e.StatusCode == HttpStatusCode.Unauthorized)
                    return null;
                throw;
            }
        }
    }

    /// <summary>
    /// Permissions are cached per user name and password, so a later sign-in of another user, or
    /// with another password, asks the server again.
    /// </summary>
    public class UsersWithCache : Users
    {
        IAppCache cache = new CachingService();

        public override Permissions? GetPermissions(string userName, string password)
        {
            return cache.GetOrAdd($"IUser-GetPermissions-{userName}-{password}", () => base.GetPermissions(userName, password));
        }
    }
}
