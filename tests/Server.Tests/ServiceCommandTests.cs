using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The server program as the manager starts it, with a service verb and without one. The run
    /// without a verb uses the default data folder and port 5610, as the README's start does.
    /// </summary>
    public class ServiceCommandTests
    {
        private static Process StartServer(bool redirect, params string[] arguments)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardError = redirect, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "priroRo.Organizer.OP.Server.dll"));
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            return Process.Start(info);
        }

        [Fact]
        public void ServiceVerbWithoutServiceControlManagerSaysSoAndFails()
        {
            using (var server = StartServer(true, "install", "--sudo"))
            {
                var error = server.StandardError.ReadToEnd();
                Assert.True(server.WaitForExit(30000));
                Assert.Equal(1, server.ExitCode);
                Assert.Contains("service control manager", error);
            }
        }

        [Fact]
        public void WithoutVerbItServesInTheConsoleUntilSigterm()
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo LLC");
            var created = !Directory.Exists(dataFolder);
            using (var server = StartServer(false))
            using (var http = new HttpClient())
            {
                var status = HttpStatusCode.NotFound;
                for (int i = 0; i < 120 && status != HttpStatusCode.OK && !server.HasExited; i++)
                {
                    Thread.Sleep(500);
                    try { status = http.GetAsync("http://127.0.0.1:5610/verify").Result.StatusCode; }
                    catch (AggregateException) { }
                }
                Assert.Equal(HttpStatusCode.OK, status);

                Process.Start("kill", "-TERM " + server.Id).WaitForExit();
                Assert.True(server.WaitForExit(30000));
                Assert.Equal(0, server.ExitCode);
            }
            if (created)
                Directory.Delete(dataFolder, true);
        }
    }
}
