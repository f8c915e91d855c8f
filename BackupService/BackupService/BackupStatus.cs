/*
 * Publishes the backup service's current state as an XML file in the shared server data folder so
 * another process can read it: whether a backup or a restore is running, a progress value and a
 * message. Save overwrites the file with the whole object. Load reads it without removing it, so
 * the latest snapshot stays readable until the next save. A missing, empty or unparsable file
 * yields a default instance with both flags false, zero progress and a null message.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PriroRo.Organizer.Server.BackupService
{
    [Localizable(false)]
    [XmlRoot(ElementName = "Status")]
    public class BackupStatus
    {
        public bool InProgress { get; set; }
        public bool RestoreInProgress { get; set; }
        public int Progress { get; set; }
        public string Message { get; set; }

        public static BackupStatus Load()
        {
            // Counting lines treats a file that exists but has no content the same as a missing
            // file, so a default status is returned.
            if (File.Exists(FilePath) && File.ReadAllLines(FilePath).Count() > 0)
            {
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(BackupStatus));
                    using FileStream f = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                    BackupStatus status = (BackupStatus)s.Deserialize(f);
                    f.Close();

                    return status;
                }
                catch { }
            }
            else
            {
                return new BackupStatus();
            }
            return new BackupStatus();
        }

        private static string FilePath
        {
            get
            {
                string fp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo Organizer v2", "Server", "backupstatus.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(fp));
                return fp;
            }
        }

        public void Save()
        {
            XmlSerializer s = new XmlSerializer(typeof(BackupStatus));
            StreamWriter w = new StreamWriter(FilePath);
            s.Serialize(w, this);
            w.Close();
        }
    }
}
