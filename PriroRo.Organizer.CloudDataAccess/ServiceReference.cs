/*
 * Holds the single HttpClient that the data-access classes share, configured once with
 * decompression, a base address and a five-minute timeout. The Client property keeps a bearer
 * token current by calling Login whenever more than four minutes have passed since the last
 * successful login. UserName and Password must therefore be set before the first request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Net.Http.Headers;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace PriroRo.Organizer.CloudDataAccess
{
    public static class ServiceReference
    {
        public static string UserName{ get; set; }
        public static string Password { get; set; }
        /// <summary>
        /// MinValue makes the first Client access always log in.
        /// </summary>
        private static DateTime lastLogin = DateTime.MinValue;
        private static HttpClient client;

        static ServiceReference()
        {
            HttpClientHandler clientHandler = new HttpClientHandler();

            if (clientHandler.SupportsAutomaticDecompression)
                clientHandler.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;

            client = HttpClientFactory.Create(clientHandler);
            client.BaseAddress = new Uri("https://api.filing-service.example/api/v1/");
            // The setting PRIRORO_CLOUD_ADDRESS (an environment variable) points the client at
            // another service, such as a local replacement.
            var address = Environment.GetEnvironmentVariable("PRIRORO_CLOUD_ADDRESS");
            if (!string.IsNullOrEmpty(address))
                client.BaseAddress = new Uri(address);
            client.Timeout = TimeSpan.FromMinutes(5);
        }
        public static bool VerifyConnectionToServer()
        {
            try
            {
                // Uses the field directly, so no login is attempted. Only 200 counts; any other
                // status or exception yields false.
                var response = client.GetAsync("account/verify").Result;
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static HttpClient Client
        {
            get
            {
                var now = DateTime.Now;
                // A login at minute 0 is reused at minute 3 but renewed at minute 5. A failed
                // login leaves lastLogin unchanged, so the next access tries again.
                if (now.Subtract(lastLogin) > TimeSpan.FromMinutes(4))
                {
                    string errors;
                    if (!Login(out errors))
                        throw new ApplicationException("Login Failed. Unable to get access token: " + errors);
                }
                return client;
            }
        }
        public static bool Login(out string errors)
        {
            errors = string.Empty;
            
            var formContent = new FormUrlEncodedContent(new Dictionary<string, string> {
                {"Username", UserName},
                {"Password", Password}});

            // Posts through the field rather than the Client property, so logging in cannot
            // recurse into another login.
            var response = client.PostAsync("account/token", formContent).Result;
            
            if (!response.IsSuccessStatusCode)
            {
                // The failure body is read as JSON, and its "Errors" string becomes the out value.
                var result = response.Content.ReadAsAsync<JObject>().Result;
                errors = result.Value<string>("Errors");
                return false;
            }

            //get the access token
            var token = response.Content.ReadAsAsync<JObject>().Result.Value<string>("AccessToken");

            //attach the access token to the client
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // Stamped only after the new token is set in the shared client's default headers,
            // which every later request carries.
            lastLogin = DateTime.Now;
            return true;
        }

        public static void ClearCache()
        {
            CacheService.Cache.Clear();
        }
    }
}
