/*
 * Asks the service for the permission of the account whose bearer token the shared client carries,
 * returning null when the service answers 404.
 */
using System;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;
using Microsoft.Practices.Composite.Events;
using System.Net;
using System.Net.Http;

namespace PriroRo.Organizer.CloudDataAccess
{
    public class Users : IUsers
    {
        #region IUsers Members

        public Permissions? GetPermissions(string userName, string password)
        {
            var client = ServiceReference.Client;
            var response = client.GetAsync("account/permissions");
            if (response.Result.StatusCode == HttpStatusCode.NotFound)
                return null;

            if (response.Result.IsSuccessStatusCode)
                return response.Result.Content.ReadAsAsync<Permissions>().Result;
            
            // Other failures throw with the status code and reason phrase, so null means only "not
            // found".
            throw new ApplicationException("Error: " + response.Result.StatusCode + " : " + response.Result.ReasonPhrase);
        }

        #endregion
    }
}
