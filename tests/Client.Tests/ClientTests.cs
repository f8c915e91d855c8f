using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using PriroRo;
using PriroRo.Organizer.Code;
using PriroRo.Organizer.Models;
using PriroRo.Organizer.Properties;
using PriroRo.Organizer.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// The desktop client's start rule for its data folder, and its sign-in and imports against
    /// the on-premise server, run as its own process from the built 019 (port 5610 and the data
    /// folder under /usr/share, as the README's start), with one user; a monitor with OCR rebuilds
    /// a scan as a PDF of its pages.
    /// </summary>
    public class ClientTests
    {
        private static readonly string ServerData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo LLC");

        private static string Folder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static bool WaitUntil(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        private static Process StartServer()
        {
            var server = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "priroRo.Organizer.OP.Server", "bin",
                Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))), "net10.0", "priroRo.Organizer.OP.Server.dll"));
            // The server writes its marker once its data is ready; a stopped one leaves it behind.
            var marker = Path.Combine(ServerData, "priroRo Organizer", "Server.running");
            File.Delete(marker);
            var process = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(server) });
            Assert.True(WaitUntil(() => File.Exists(marker), 60));
            Assert.True(WaitUntil(() =>
            {
                try { using (var response = (HttpWebResponse)WebRequest.Create("http://localhost:5610/verify").GetResponse()) return response.StatusCode == HttpStatusCode.OK; }
                catch (WebException) { return false; }
            }, 60));
            return process;
        }

        private static void Run(string program, string arguments)
        {
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }).WaitForExit();
        }

        private static void Stop(Process server)
        {
            Run("kill", "-TERM " + server.Id);
            server.WaitForExit(30000);
        }

        [Fact]
        public void DataFolderIsCreatedOnTheFirstRunAndAMissingOneRefusedLater()
        {
            var dataPath = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));
            Settings.Default.DataPath = dataPath;
            Settings.Default.FirstRun = true;
            Assert.True(Program.PrepareDataFolder(out var path));
            Assert.Equal(dataPath, path);
            Assert.True(Directory.Exists(dataPath));

            Directory.Delete(dataPath);
            Settings.Default.FirstRun = false;
            Assert.False(Program.PrepareDataFolder(out path));
            Assert.False(Directory.Exists(dataPath));
        }

        [Fact]
        public void SignedInClientImportsPrintedAndMonitoredFilesIntoTheServer()
        {
            var created = !Directory.Exists(ServerData);
            var server = StartServer();
            Stop(server);
            var store = Path.Combine(ServerData, "priroRo Organizer");
            File.WriteAllText(Path.Combine(store, "Settings.xml"),
                "<priroRoOrganizerConfiguration><InstallationMode>MultiComputerClientServer</InstallationMode></priroRoOrganizerConfiguration>");
            Run("sqlite3", "\"" + Path.Combine(store, "priroRoOrganizer.db") + "\" \"DELETE FROM Users WHERE Username = 'anna'; INSERT INTO Users (Username, Password, Permissions, IsAdministrator) VALUES ('anna', 'secret1', 255, 0);\"");
            server = StartServer();
            try
            {
                Assert.False(DataAccess.Connect(ServerKind.OnPremise, "http://localhost:5610", "anna", "wrong", out _));
                Assert.True(DataAccess.Connect(ServerKind.OnPremise, "http://localhost:5610", "anna", "secret1", out _));
                Assert.IsType<PriroRo.Organizer.OnPremiseDataAccess.Labels>(DataAccess.Labels);

                Settings.Default.DataPath = Folder("client");
                var watched = Folder("watched");
                var backup = Folder("backup");
                var label = DataAccess.Labels.GetAll().First();
                FolderMonitorRepository.Instance.FolderMonitors.Add(new FolderMonitorEntity
                {
                    Name = "Scans", FolderPath = watched, BackupFolderPath = backup, Labels = new List<Guid> { label.ID }
                });
                var ocrWatched = Folder("ocr");
                var ocrBackup = Folder("ocr-backup");
                FolderMonitorRepository.Instance.FolderMonitors.Add(new FolderMonitorEntity
                {
                    Name = "OCR", FolderPath = ocrWatched, BackupFolderPath = ocrBackup, PerformOcr = true
                });
                // Names of this run's own, as the server may hold documents of earlier runs.
                var run = Guid.NewGuid().ToString("N").Substring(0, 8);
                var printed = Path.Combine(Folder("printer"), run + "printed.bmp");
                File.WriteAllBytes(printed, Bitmap());

                var main = new MainViewModel();
                main.ImportFromPrinter(printed);
                Assert.False(File.Exists(printed));

                // Files older than a minute are taken on the monitor's next round (every 10 s).
                foreach (var name in new[] { run + "first.bmp", run + "second.bmp" })
                {
                    File.WriteAllBytes(Path.Combine(watched, name), Bitmap());
                    File.SetLastWriteTime(Path.Combine(watched, name), DateTime.Now.AddMinutes(-2));
                }
                File.WriteAllBytes(Path.Combine(ocrWatched, run + "scan.tif"), TwoPageTiff());
                File.SetLastWriteTime(Path.Combine(ocrWatched, run + "scan.tif"), DateTime.Now.AddMinutes(-2));
                Assert.True(WaitUntil(() => Directory.GetFiles(backup).Length == 2 && Directory.GetFiles(ocrBackup).Length == 1, 60));
                Assert.Empty(Directory.GetFiles(watched));
                Assert.Empty(Directory.GetFiles(ApplicationHelper.FolderMonitorErrorPath));

                var documents = DataAccess.Documents.SortAndFilter("", "NameAZ", new HashSet<Guid>(), new HashSet<Guid>(), false, "", 1, 1000, "", null, null)
                    .FilteredDocuments.Where(d => d.Name.StartsWith(run)).ToList();
                Assert.Equal(new[] { "first", "printed", "scan", "second" }, documents.Select(d => d.Name.Substring(8)).OrderBy(n => n));
                // The monitor with OCR rebuilt the scan as one PDF of its two pages.
                var scan = documents.Single(d => d.Name == run + "scan");
                using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(ApplicationHelper.DocumentStorePath, scan.FileName), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    Assert.Equal(2, pdf.PageCount);
                Assert.Equal(new[] { "first", "second" }, documents.Where(d => DataAccess.Documents.Get(d.ID).Labels.Any(l => l.ID == label.ID)).Select(d => d.Name.Substring(8)).OrderBy(n => n));
            }
            finally
            {
                Stop(server);
                if (created)
                    Directory.Delete(ServerData, true);
            }
        }

        /// <summary>
        /// A TIFF of two 2 by 2 grey pages (8 bits a pixel, uncompressed), written here since
        /// Mono's System.Drawing cannot write a multi-page TIFF.
        /// </summary>
        private static byte[] TwoPageTiff()
        {
            var tiff = new MemoryStream();
            var writer = new BinaryWriter(tiff);
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
            writer.Write(8);
            for (int page = 0; page < 2; page++)
            {
                int pixels = (int)tiff.Position + 2 + 9 * 12 + 4;
                writer.Write((short)9);
                // Width, height, bits a sample, no compression, black is zero, strip offset, samples
                // a pixel, rows a strip, strip bytes: each a SHORT (3) or LONG (4) entry of one value.
                foreach (var entry in new[] { new[] { 256, 3, 2 }, new[] { 257, 3, 2 }, new[] { 258, 3, 8 }, new[] { 259, 3, 1 },
                    new[] { 262, 3, 1 }, new[] { 273, 4, pixels }, new[] { 277, 3, 1 }, new[] { 278, 3, 2 }, new[] { 279, 4, 4 } })
                {
                    writer.Write((short)entry[0]);
                    writer.Write((short)entry[1]);
                    writer.Write(1);
                    writer.Write(entry[2]);
                }
                writer.Write(page == 0 ? pixels + 4 : 0);
                writer.Write(new byte[] { 0x80, 0x80, 0x80, 0x80 });
            }
            return tiff.ToArray();
        }

        /// <summary>
        /// A 2 by 2 grey 24-bit BMP.
        /// </summary>
        private static byte[] Bitmap()
        {
            var bytes = new byte[70];
            bytes[0] = (byte)'B'; bytes[1] = (byte)'M';
            BitConverter.GetBytes(70).CopyTo(bytes, 2);
            BitConverter.GetBytes(54).CopyTo(bytes, 10);
            BitConverter.GetBytes(40).CopyTo(bytes, 14);
            BitConverter.GetBytes(2).CopyTo(bytes, 18);
            BitConverter.GetBytes(2).CopyTo(bytes, 22);
            BitConverter.GetBytes((short)1).CopyTo(bytes, 26);
            BitConverter.GetBytes((short)24).CopyTo(bytes, 28);
            for (int i = 54; i < 70; i++)
                bytes[i] = 0x80;
            return bytes;
        }
    }
}
