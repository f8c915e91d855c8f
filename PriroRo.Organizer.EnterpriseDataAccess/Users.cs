/*
 * Asks the server for the permissions of the session held in ServiceReference.Client's cookies,
 * returning null when the server answers 404.
 */
using PriroRo.Organizer.IDataAccess;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public class Users : IUsers
    {

        public Permissions? GetPermissions(string userName, string password)
        {

            var response = ServiceReference.Client.GetAsync("account/getpermissions").Result;

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            if (response.IsSuccessStatusCode)
            {
                // Reads the body as a dynamic JSON object and casts its Permissions member to the
                // Permissions type.
                return (Permissions)response.Content.ReadAsAsync<dynamic>().Result.Permissions;
            }
            else
            {
                throw new ApplicationException("Error: " + response.StatusCode + " : " + response.ReasonPhrase);
            }
        }
    }
}
