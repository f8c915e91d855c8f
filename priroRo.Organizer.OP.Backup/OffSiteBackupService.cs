using Azure.Storage.Blobs;
using priroRo.Organizer.OP.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace priroRo.Organizer.OP.Backup
{
    /// <summary>
    /// One off-site backup as the service lists it.
    /// </summary>
    public class AvailableBackup
    {
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// The account calls of the off-site backup service, whose address is a setting.
    /// </summary>
    public static class OffSiteBackupService
    {
        /// <summary>
        /// Checks the account; throws when the service refuses it.
        /// </summary>
        public static void EnableOffSiteBackup(string userName, string password)
        {
            new OffSiteBackupAccount(userName, password).Login();
        }

        public static List<AvailableBackup> GetAvailableBackups(string userName, string password)
        {
            return new OffSiteBackupAccount(userName, password).GetAvailableBackups();
        }
    }

    /// <summary>
    /// A session with the service: a cookie login, then an access grant of the form
    /// "limit,container,token" for the account's blob container.
    /// </summary>
    internal class OffSiteBackupAccount
    {
        private readonly HttpClient httpClient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string userName;
        private readonly string password;
        private BlobContainerClient container;

        public OffSiteBackupAccount(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        private static string ServiceUrl
        {
            get { return priroRoOrganizerConfiguration.Instance.OffSiteBackupServiceUrl.TrimEnd('/'); }
        }

        public long AccountLimit { get; private set; }

        public void Login()
        {
            var loginContent = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "Email", userName },
                { "Password", password },
            });
            var response = httpClient.PostAsync(ServiceUrl + "/account/jsonlogin", loginContent).Result;
            response.EnsureSuccessStatusCode();
            var loginResponse = response.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrEmpty(loginResponse) || loginResponse.Contains("errors"))
                throw new Exception("Login Failure");
        }

        public List<AvailableBackup> GetAvailableBackups()
        {
            Login();
            var response = httpClient.GetAsync(ServiceUrl + "/api/backups").Result;
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<List<AvailableBackup>>(response.Content.ReadAsStringAsync().Result,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>
        /// The account's blob container, reached with the granted token.
        /// </summary>
        public BlobContainerClient Container
        {
            get
            {
                if (container == null)
                {
                    Login();
                    var response = httpClient.GetAsync(ServiceUrl + "/api/access").Result;
                    response.EnsureSuccessStatusCode();
                    string[] tokenParts = response.Content.ReadAsStringAsync().Result.Replace("\"", "").Split(',');
                    AccountLimit = long.Parse(tokenParts[0]);
                    container = new BlobContainerClient(new Uri(priroRoOrganizerConfiguration.Instance.OffSiteBackupStorageUrl.TrimEnd('/') + "/" + tokenParts[1] + "?" + tokenParts[2]));
                }
                return container;
            }
        }
    }
}
