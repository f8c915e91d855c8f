using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Nancy.Hosting.Self;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.Server;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The on-premise server as its start joins it: the service started (database, search, job
    /// servers) and the bootstrapper with its modules served on a free local port, with every path
    /// of the settings in a temporary folder.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
        public readonly Uri Address;
        private readonly priroRoOrganizerService service = new priroRoOrganizerService();
        private readonly NancyHost host;

        public ServerFixture()
        {
            var configuration = priroRoOrganizerConfiguration.Instance;
            configuration.ApplicationDataDirectoryPath = Directory.CreateDirectory(Folder).FullName;
            configuration.Initialize();
            configuration.DocumentDirectoryPath = Directory.CreateDirectory(Path.Combine(Folder, "Documents")).FullName;
            configuration.TempDirectoryPath = Path.Combine(Folder, "Temp");
            configuration.SearchIndexDirectoryPath = Path.Combine(Folder, "Index");
            configuration.DatabaseFilePath = Path.Combine(Folder, "priroRoOrganizer.db");
            configuration.HangfireDatabaseFilePath = Path.Combine(Folder, "Hangfire.db");
            configuration.ServerRunningMarkerFilePath = Path.Combine(Folder, "Server.running");

            service.Start();
            for (int i = 0; i < 300 && !File.Exists(configuration.ServerRunningMarkerFilePath); i++)
                Thread.Sleep(100);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            host = new NancyHost(new priroRoNancyBootstrapper(), Address);
            host.Start();
        }

        public void Dispose()
        {
            host.Stop();
            service.Stop();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Calls the API the way the on-premise client does: a User-Agent, a token from /auth.
    /// </summary>
    public class ApiClient
    {
        private readonly HttpClient http;

        public ApiClient(ServerFixture server)
        {
            http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None }) { BaseAddress = server.Address };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("priroRo Organizer On-Premise Client");
        }

        public HttpResponseMessage Login(string userName = null, string password = null)
        {
            var form = new Dictionary<string, string>();
            if (userName != null)
            {
                form["UserName"] = userName;
                form["Password"] = password;
            }
            var response = http.PostAsync("/auth", new FormUrlEncodedContent(form)).Result;
            if (response.IsSuccessStatusCode)
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", (string)JObject.Parse(Text(response))["Token"]);
            return response;
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null, string acceptEncoding = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (acceptEncoding != null)
                request.Headers.AcceptEncoding.ParseAdd(acceptEncoding);
            return http.SendAsync(request).Result;
        }

        public HttpResponseMessage Get(string path) { return Send(HttpMethod.Get, path); }
        public HttpResponseMessage Post(string path, object body = null) { return Send(HttpMethod.Post, path, body ?? new { }); }
        public HttpResponseMessage Put(string path, object body) { return Send(HttpMethod.Put, path, body); }
        public HttpResponseMessage Delete(string path) { return Send(HttpMethod.Delete, path); }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static JToken Json(HttpResponseMessage response)
        {
            return JToken.Parse(Text(response));
        }

        /// <summary>
        /// Sends the file in chunks of the given size, then the checksum.
        /// </summary>
        public HttpResponseMessage Upload(string fileName, byte[] content, int chunkSize, Guid documentId, string checksum = null)
        {
            var clientId = Guid.NewGuid().ToString();
            for (int offset = 0; offset < content.Length; offset += chunkSize)
            {
                var length = Math.Min(chunkSize, content.Length - offset);
                var chunk = new byte[length];
                Array.Copy(content, offset, chunk, 0, length);
                var accepted = Post("/api/v1/files/fileupload", new { Filename = fileName, ClientId = clientId, Length = length, Buffer = chunk });
                if (accepted.StatusCode != HttpStatusCode.Accepted)
                    return accepted;
            }
            checksum = checksum ?? Convert.ToBase64String(MD5.HashData(content));
            return Post("/api/v1/files/fileuploaddone", new { Filename = fileName, ClientId = clientId, Checksum = checksum, DocumentId = documentId, VersionComments = "new version" });
        }
    }
}
