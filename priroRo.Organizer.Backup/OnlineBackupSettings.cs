/*
 * Holds the online backup settings as one process-wide object, serialized to an XML file under the
 * common application data folder. Instance loads the file on first use and reloads it whenever its
 * last-write time changes, falling back to defaults when the file is missing or empty. Save writes
 * the object back under the same lock. Because Save changes the file's timestamp, the next
 * Instance call returns a freshly loaded object rather than the one that was saved.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace priroRo.Organizer.Backup
{
    [Localizable(false)]
    [XmlRoot(ElementName = "Settings")]
    public class OnlineBackupSettings
    {
        /// <summary>
        /// settings is the cached object and settingsFileLastModified the write time it was loaded
        /// at; thisLock serializes loads and saves.
        /// </summary>
        static OnlineBackupSettings settings = null;
        static DateTime settingsFileLastModified = DateTime.MinValue;
        static object thisLock = new object();

        private OnlineBackupSettings()
        {
        }

        public string Email { get; set; }

        public string Password { get; set; }

        public int BackupFrequency { get; set; }

        public DateTime LastSuccessfulRun { get; set; }

        public string LastError { get; set; }

        /// <summary>
        /// Where the online archive service and its blob storage are; the vendor's addresses
        /// unless set.
        /// </summary>
        public string BackupServiceUrl { get; set; } = "https://archive-service.example";
        public string BackupStorageUrl { get; set; } = "https://archivestore.example";

        public static OnlineBackupSettings Instance
        {
            get
            {
                // Stale settings are replaced under the lock, never cleared, so no reader gets null.
                if (settings == null || File.Exists(SettingsFilePath) && File.GetLastWriteTime(SettingsFilePath) != settingsFileLastModified)
                {
                    lock (thisLock)
                    {
                        // With no file the defaults stay cached, because later calls reload only
                        // once the file exists with a different write time. An empty file likewise
                        // keeps the defaults until it is rewritten.
                        if (File.Exists(SettingsFilePath) && File.ReadAllLines(SettingsFilePath).Count() > 0)
                        {
                            var serializer = new XmlSerializer(typeof(OnlineBackupSettings));
                            using var objectReader = new FileStream(SettingsFilePath, FileMode.Open);

                            settings = (OnlineBackupSettings)serializer.Deserialize(objectReader);
                            objectReader.Close();
                            settingsFileLastModified = File.GetLastWriteTime(SettingsFilePath);
                        }
                        else
                        {
                            settings = new OnlineBackupSettings();
                            settingsFileLastModified = File.GetLastWriteTime(SettingsFilePath);
                        }
                    }
                }
                return settings;
            }
        }

        private static string SettingsFilePath
        {
            get
            {
                string docFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo LLC", "priroRo Organizer Server", "OnlineBackupSettings.xml");
                // The directory is created on every access, so Save can create the file even when
                // the folder is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(docFilePath));
                return docFilePath;
            }
        }

        public void Save()
        {
            lock (thisLock)
            {
                var serializer = new XmlSerializer(typeof(OnlineBackupSettings));
                // StreamWriter replaces the file's previous contents rather than appending to
                // them.
                var objectWriter = new StreamWriter(SettingsFilePath);

                serializer.Serialize(objectWriter, this);
                objectWriter.Close();
            }
        }
    }
}
