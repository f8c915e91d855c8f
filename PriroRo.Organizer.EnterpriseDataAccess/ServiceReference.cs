/*
 * Holds the single HttpClient that all the data-access classes share, along with the server
 * address and the credentials, and manages the login session. CreateClient must run first: it
 * builds the client with a cookie container, sets the default headers and base address, and probes
 * account/verify. Login posts the credentials as a form. On success it starts a background
 * heartbeat thread that pings the server every ten seconds and publishes LogInAgain once a ping
 * fails. LogOff stops that thread before it posts the logoff request.
 */
using static PriroRo.Organizer.IDataAccess.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;

namespace PriroRo.Organizer.EnterpriseDataAccess
{
    public static class ServiceReference
    {
        private static HttpClient client;

        public static string UserName { get; set; }
        public static string Password { get; set; }
        private static string address;
        /// <summary>
        /// Adds a trailing slash if one is missing, e.g. a base ending in "/app" becomes "/app/".
        /// Without it, relative paths such as account/verify would replace the last segment instead
        /// of resolving under it.
        /// </summary>
        public static string Address 
        {
            get
            {
                if (! address.EndsWith("/"))
                {
                    return address + "/";
                }
                return address;
            }
            set
            {
                address = value;
            }
        }
        private static Thread heartBeatThread; 
        private static readonly ManualResetEvent stopHeartBeat = new ManualResetEvent(false);

        public static bool CreateClient()
        {


            // Redirects are not followed, so a redirect answer shows up as a non-OK status in
            // verify and heartbeat.
            var handler = new HttpClientHandler()
            {
                AllowAutoRedirect = false
            };

            // maintain session cookie between calls
            var cookieContainer = new CookieContainer();
            handler.CookieContainer = cookieContainer;


            // Any previous client is disposed and replaced, so CreateClient can be called again.
            // The new client starts with an empty cookie container and therefore with no session.
            client?.Dispose();
            client = new HttpClient(handler);

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("priroRoOrganizerApplication",
                                                                                            "YOUR_APPLICATION_KEY");
            client.DefaultRequestHeaders.Add("User-Agent", "priroRo Organizer Client");
            

            try
            {
                // A malformed address throws here and, like an unreachable server, is caught and
                // reported as false.
                client.BaseAddress = new Uri(Address);  
                var response = client.GetAsync("account/verify").Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool CheckVersion()
        {
            var response = client.GetAsync("account/clientversion").Result;

            response.EnsureSuccessStatusCode();

            string serverVersion =  response.Content.ReadAsAsync<string>().Result;
            string clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                                   
            return clientVersion == serverVersion;
        }

        public static HttpClient Client { get {return client;}}

        public static bool Login(out string errors)
        {
            errors = string.Empty;

            //  define the parameters that we are going to send
            var parameters = new Dictionary<string, string> { 
                      { "Username", UserName }, 
                      { "Password", Password } 
                };
            // define the encoded contents
            var encodedContent = new FormUrlEncodedContent(parameters);
            //  Perform the action by posting to the URL, passing the URL encoded parameters
            var response = client.PostAsync("account/jsonlogin", encodedContent).Result;

            response.EnsureSuccessStatusCode();

            var result =  response.Content.ReadAsAsync<LogInReturnValue>().Result;

            if (!result.success)
            {
                errors = result.error;
                return false;
            }

            // Keeps to one heartbeat thread: a new one starts only if none exists or the last one
            // has ended. Reset clears any stop signal left over from an earlier LogOff.
            if ((heartBeatThread == null) || (!heartBeatThread.IsAlive))
            {
                stopHeartBeat.Reset();
                // A background thread, so it never keeps the process alive once the program ends.
                heartBeatThread = new Thread(HeartBeat) { IsBackground = true };
                heartBeatThread.Start();
            }

            return true;
        }

        /// <summary>
        /// Keep session alive
        /// </summary>
        private static void HeartBeat()
        {
            while (true)
            {
                try
                {
                    var response = client.GetAsync("account/heartbeat").Result;

                    // Any status other than OK raises one LogInAgain and ends the thread.
                    // Exceptions are swallowed, and the loop tries again.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // notify that we need to login
                        EventAggregator.GetEvent<LogInAgain>().Publish(true);
                        return;
                    }
                }
                catch
                {
                    // ignore the error
                }
                // Waits ten seconds between pings, but returns at once when LogOff sets the event.
                if (stopHeartBeat.WaitOne(10000))
                    return;
            }
        }

        public static void LogOff()
        {
            if (heartBeatThread != null && heartBeatThread.IsAlive)
            {
                stopHeartBeat.Set();
                // Join waits for any ping in progress to finish, so no heartbeat is sent after the
                // logoff request.
                heartBeatThread.Join();
            }

            var response = client.PostAsync("account/jsonlogoff", null).Result;
            response.EnsureSuccessStatusCode();
        }
    }

    public class LogInReturnValue
    {
        public bool success { get; set; }
        public string error { get; set; }
    }

    public class LogInAgain : CompositePresentationEvent<bool> { };
}
