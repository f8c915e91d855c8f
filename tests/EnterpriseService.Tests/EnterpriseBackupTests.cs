using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.WindowsAzure.Storage.Blob;
using PriroRo.Organizer.Server.BackupService;
using priroRo.Organizer.Backup;
using priroRo.Organizer.Restore;
using Xunit;
using ServerSettings = PriroRo.Organizer.Server.Properties.Settings;

namespace EnterpriseService.Tests
{
    /// <summary>
    /// The enterprise backup: the backup service's command loop (run behind its licence check),
    /// its settings, and an online backup listed and downloaded through the archive replacement and
    /// azurite, which reads the admin program's server settings. The settings and command files live
    /// where the programs keep them.
    /// </summary>
    [Collection("backup settings")]
    public class EnterpriseBackupTests
    {
        private static readonly string ServerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo Organizer v2", "Server");

        private static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        private static Process Start(string program, string arguments)
        {
            return Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = AppContext.BaseDirectory, UseShellExecute = false });
        }

        [Fact]
        public void CommandsReachTheServiceLoopAndARestoreEndsItAndTheLockIsExclusive()
        {
            var status = Path.Combine(ServerFolder, "backupstatus.xml");
            var command = Path.Combine(ServerFolder, "backupCommand.xml");
            if (Directory.Exists(ServerFolder))
                Directory.Delete(ServerFolder, true);
            using (var service = Start("mono", "BackupServiceLoop.exe"))
            try
            {
                Assert.True(WaitUntil(() => File.Exists(status)));

                foreach (var sent in new[] { Command.Start, Command.Stop, Command.None })
                {
                    new BackupCommand { Command = sent }.Save();
                    Assert.True(WaitUntil(() => !File.Exists(command)));
                    Assert.False(service.HasExited);
                }
                File.WriteAllText(command, "<BackupService><Command>Unknown</Command></BackupService>");
                var written = File.GetLastWriteTimeUtc(status);
                Assert.True(WaitUntil(() => File.GetLastWriteTimeUtc(status) > written));
                Assert.False(service.HasExited);

                new BackupCommand { Command = Command.RestoreStart }.Save();
                Assert.True(service.WaitForExit(10000));
                Assert.Equal(0, service.ExitCode);
            }
            finally
            {
                if (!service.HasExited)
                    service.Kill();
            }
            // The lock is exclusive: a second holder is refused until the first lets go.
            Assert.True(Settings.GetLock());
            Assert.False(Settings.GetLock());
            Settings.CloseStream();
            Assert.True(Settings.GetLock());
            Settings.CloseStream();
        }

        [Fact]
        public void PasswordSavedByTheBackupScreenIsReadByTheService()
        {
            var settings = OnlineBackupSettings.Instance;
            settings.Email = "me@example.com";
            // As the Backup screen saves it (022 BackupViewModel).
            settings.Password = CipherUtility.Encrypt<AesManaged>("secret", "priroRoOrganizer", PriroRo.Organizer.Server.WindowsService.ApplicationLicense.ComputerIdentificationNumber);
            settings.BackupFrequency = 24;
            settings.Save();
            File.SetLastWriteTime(SettingsFile, DateTime.Now.AddSeconds(1));

            var reloaded = OnlineBackupSettings.Instance;
            Assert.NotSame(settings, reloaded);
            Assert.Equal(24, reloaded.BackupFrequency);
            var password = typeof(Settings).Assembly.GetType("PriroRo.Organizer.Server.BackupService.Program")
                .GetProperty("Password", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("secret", password.GetValue(null));
        }

        private static string SettingsFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo LLC", "priroRo Organizer Server", "OnlineBackupSettings.xml"); }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void OnlineBackupIsListedAndDownloadedForRestoreAndAWrongPasswordIsRefused()
        {
            var folder = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            int blobPort = FreePort(), servicePort = FreePort();
            var accounts = Path.Combine(folder, "accounts.json");
            File.WriteAllText(accounts, "[{\"Email\":\"me@example.com\",\"Password\":\"secret\",\"Limit\":100000}]");
            var archive = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "OffSiteBackupService", "bin",
                Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))), "net10.0", "OffSiteBackupService.dll"));
            var storage = $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:{blobPort}/devstoreaccount1;";
            using (var azurite = Start("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {blobPort} --inMemoryPersistence --skipApiVersionCheck --silent"))
            using (var service = Start("dotnet", $"\"{archive}\" --urls http://127.0.0.1:{servicePort} --Accounts \"{accounts}\" --Storage \"{storage}\""))
            {
                try
                {
                    var settings = OnlineBackupSettings.Instance;
                    settings.BackupServiceUrl = $"http://127.0.0.1:{servicePort}";
                    settings.BackupStorageUrl = $"http://127.0.0.1:{blobPort}/devstoreaccount1";
                    settings.Save();
                    Assert.True(WaitUntil(() => { try { return new OnlineBackup("me@example.com", "secret").Login(); } catch (Exception) { return false; } }));
                    Assert.False(new OnlineBackup("me@example.com", "wrong").Login());
                    Assert.Throws<Exception>(() => new OnlineRestore("me@example.com", "wrong").GetAvailableBackups());

                    // A backup as the online backup leaves it: documents under their checksum names
                    // with a thumbnail, then the data set with the names it was given.
                    var document = Path.Combine(folder, "scan.pdf");
                    File.WriteAllText(document, "scanned page");
                    var dataSet = new BackupDataSet();
                    var time = new DateTime(2026, 3, 4, 5, 6, 7);
                    dataSet.BackupInformation.AddBackupInformationRow(time);
                    var row = dataSet.Documents.NewRow();
                    row["ID"] = Guid.NewGuid();
                    row["FileName"] = BackupHelpers.GetOnlineBackupFileName(document);
                    row["DateImported"] = time;
                    row["DateLastUpdated"] = time;
                    dataSet.Documents.Rows.Add(row);
                    var container = new OnlineBackup("me@example.com", "secret").OnlineBackupContainer;
                    container.GetBlockBlobReference("Documents/" + row["FileName"]).UploadFromFile(document);
                    container.GetBlockBlobReference("Documents/" + row["FileName"] + ".thumb").UploadFromByteArray(new byte[] { 1, 2 }, 0, 2);
                    dataSet.WriteXml(Path.Combine(folder, "backup.eob"));
                    var blob = container.GetBlockBlobReference("priroRoOrganizerBackup_" + time.ToString("MMddyyyy_HHmmss") + ".eob");
                    blob.Metadata["BackupTime"] = time.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    blob.UploadFromFile(Path.Combine(folder, "backup.eob"));

                    var restore = new OnlineRestore("me@example.com", "secret");
                    var backup = restore.GetAvailableBackups().Single();
                    Assert.Equal(time, backup.CreatedOn);
                    var downloaded = restore.Download(backup, Path.Combine(folder, "restore"), null);

                    var read = new BackupDataSet();
                    read.ReadXml(downloaded);
                    var name = read.Documents.Single().FileName;
                    Assert.Equal("scanned page", File.ReadAllText(Path.Combine(folder, "restore", "Documents", name)));
                    Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(folder, "restore", "Documents", name + ".thumb")));

                    // The server settings as the admin program keeps them (022): the online backup
                    // finds the document folder and the database there and stops at the database.
                    var progress = new System.Collections.Generic.List<string>();
                    new PriroRo.Organizer.Server.MainViewModel().PortNumber = "8124";
                    ServerSettings.Default.LocalPath = folder;
                    ServerSettings.Default.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=priroRoDB;User ID=sa;Password=none;Connect Timeout=2";
                    ServerSettings.Default.Save();
                    Assert.Throws<SqlException>(() => new OnlineBackup("me@example.com", "secret").Start((percent, text) => progress.Add(text)));
                    Assert.Contains("Backing up priroRo Organizer Business Edition ...", progress);
                    var reread = new ServerSettings();
                    Assert.Equal(folder, reread.LocalPath);
                    Assert.Equal("8124", reread.Port);
                }
                finally
                {
                    service.Kill();
                    azurite.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
