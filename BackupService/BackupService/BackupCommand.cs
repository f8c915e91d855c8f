/*
 * Hands a single pending command from another process to the backup service through an XML file in
 * the shared server data folder. A writer calls Save to serialize the object, and the service
 * polls Load, which deserializes the file and then deletes it, so each saved command is acted on
 * once. When the file is absent, empty or cannot be parsed, Load returns a fresh instance whose
 * Command holds the enum's default value.
 */
using PriroRo.Organizer.Server.BackupService;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PriroRo.Organizer.Server.BackupService
{
    [XmlRoot(ElementName = "BackupService")]
    [Localizable(false)]
    public class BackupCommand
    {
        public Command Command { get; set; }

        public static BackupCommand Load()
        {
            // Reading all lines first makes an existing but empty file behave the same as a
            // missing one.
            if (File.Exists(FilePath) && File.ReadAllLines(FilePath).Count() > 0)
            {
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(BackupCommand));
                    using FileStream f = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                    BackupCommand command = (BackupCommand)s.Deserialize(f);
                    f.Close();
                    // Deleting after a successful read turns the file into a one-shot message;
                    // without it the same command would be applied again on every one-second poll.
                    File.Delete(FilePath);

                    return command;
                }
                catch { }
            }
            else
            {
                return new BackupCommand();
            }
            return new BackupCommand();
        }

        private static string FilePath
        {
            get
            {
                string fp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo Organizer v2", "Server", "backupCommand.xml");
                // The folder is created on each access so that Save does not fail on a first run
                // where the directory does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(fp));
                return fp;
            }
        }

        public void Save()
        {
            XmlSerializer s = new XmlSerializer(typeof(BackupCommand));
            StreamWriter w = new StreamWriter(FilePath);
            s.Serialize(w, this);
            w.Close();
        }
    }
}
