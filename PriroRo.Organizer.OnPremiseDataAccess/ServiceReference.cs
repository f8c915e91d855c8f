/*
 * Holds the server address, credentials and access token shared by the data-access classes, and
 * hands out freshly built HTTP clients for them. Reading either client property first renews the
 * token by signing in, when credentials are set and more than ten minutes have passed since the
 * last sign-in. It then builds a client that sends the token in an Authorization header. All state
 * is static, so one sign-in serves the whole process. It also offers a connection check and
 * license settings read from the installation configuration.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using EasyHttp.Http;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public static class ServiceReference
    {
        private static string userName;
        private static string password;
        private static string address;

        public static string UserName
        {
            get
            {
                // Single-computer mode always signs in with fixed credentials whatever was set.
                if (Configuration.InstallationMode == priroRo.Organizer.OP.Common.InstallationMode.SingleComputer)
                    return "DEFAULT";
                return userName;
            }
            set { userName = value; }
        }
        public static string Password
        {
            get
            {
                if (Configuration.InstallationMode == priroRo.Organizer.OP.Common.InstallationMode.SingleComputer)
                    return "DEFAULT";
                return password;
            }
            set { password = value; }
        }
        public static string Address
        {
            // Trailing slashes are removed because every request path used here starts with one.
            get { return address.TrimEnd('/'); }
            set { address = value; }
        }

        public static System.Net.Http.HttpClient MicrosoftHttpClient
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
                {
                    // lastLogin starts at DateTime.MinValue, so the first access with credentials
                    // always signs in; a failed sign-in resets it there, so the next access tries
                    // again.
                    if ((DateTime.Now.Subtract(lastLogin) > TimeSpan.FromMinutes(10)) && !Login())
                    {
                        throw new ApplicationException("Login Failed. Unable to get access token");
                    }
                }
                // A new client is built on every access, so a renewed token applies to the very
                // next request.
                return CreateMicrosoftHttpClient();
            }
        }

        private static System.Net.Http.HttpClient CreateMicrosoftHttpClient()
        {
            var result = new System.Net.Http.HttpClient();
            result.BaseAddress = new Uri(Address);
            result.DefaultRequestHeaders.UserAgent.ParseAdd("priroRo Organizer On-Premise Client");
            // Thirty seconds, far shorter than the five minutes given to the EasyHttp client.
            result.Timeout = TimeSpan.FromSeconds(30);
            if (!string.IsNullOrWhiteSpace(AccessToken))
            {
                result.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", AccessToken);
            }
            return result;
        }

        public static EasyHttp.Http.HttpClient EasyHttpClient
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
                {
                    if ((DateTime.Now.Subtract(lastLogin) > TimeSpan.FromMinutes(10)) && !Login())
                    {
                        throw new ApplicationException("Login Failed. Unable to get access token");
                    }
                }
                return CreateEasyHttpClient();
            }
        }

        private static EasyHttp.Http.HttpClient CreateEasyHttpClient()
        {
            var result = new EasyHttp.Http.HttpClient(Address);
            result.Request.UserAgent = "priroRo Organizer On-Premise Client";
            result.Request.Accept = "application/json";
            // Anonymous-object parameters become URL path segments, which is how callers put IDs
            // into paths such as /api/v1/documents/{id}.
            result.Request.ParametersAsSegments = true;
            // Makes error statuses throw HttpException, which the data-access classes catch to
            // turn a 404 into null.
            result.ThrowExceptionOnHttpError = true;
            result.Request.Timeout = 300000;
            if (!string.IsNullOrWhiteSpace(AccessToken))
                result.Request.AddExtraHeader("Authorization", "Token " + AccessToken);
            return result;
        }

        public static bool VerifyConnectionToServer()
        {
            try
            {
                // Uses the raw client factory, so no sign-in is attempted; any exception,
                // including an unreachable server, yields false.
                if (CreateEasyHttpClient().Get("/verify").StatusCode == HttpStatusCode.OK)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool Login()
        {
            try
            {
                // Calls the factory rather than the EasyHttpClient property, whose getter can call
                // Login again.
                dynamic returnValue = CreateEasyHttpClient().Post("/auth", new {userName = UserName, password = Password},
                    "application/x-www-form-urlencoded").DynamicBody;
                AccessToken = returnValue.Token;
                lastLogin = DateTime.Now;
                Trace.WriteLine("Token Refreshed");
                return true;
            }
            catch
            {
                // Clearing the token stops new clients from sending a stale one after a failed
                // sign-in.
                AccessToken = string.Empty;
                lastLogin = DateTime.MinValue;
                return false;
            }
        }

        static DateTime lastLogin = DateTime.MinValue;
        static string AccessToken = string.Empty;

        /// <summary>
        /// True in every mode except SingleComputer.
        /// </summary>
        public static bool UserCredentialsRequiredToLogin => Configuration.InstallationMode != priroRo.Organizer.OP.Common.InstallationMode.SingleComputer;

        public static string LicenseFileLocation => Configuration.ApplicationDataDirectoryPath;

        public static string LicenseAccount
        {
            get => Configuration.Account;
            set
            {
                Configuration.Account = value;
                // Each assignment persists the configuration immediately.
                Configuration.Write();
            }
        }

        /// <summary>
        /// Defaults to the shared configuration instance; every installation-mode check and license
        /// property reads through it.
        /// </summary>
        public static priroRo.Organizer.OP.Common.priroRoOrganizerConfiguration Configuration { get; set; } = priroRo.Organizer.OP.Common.priroRoOrganizerConfiguration.Instance;
    }
}
