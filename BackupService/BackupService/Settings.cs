/*
 * Keeps the backup service to one running instance by holding an exclusive handle on a lock file
 * in the shared server data folder. GetLock opens the file with no sharing and keeps the stream in
 * a static field, so a second process's open throws and that process gets false. CloseStream
 * releases the handle.
 */
using System;
using System.IO;

namespace PriroRo.Organizer.Server.BackupService
{
    public static class Settings
    {
        public static string LOCK_FILE = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "priroRo Organizer v2", "Server", "backupLock.txt");

        private static FileStream lockStream = null;

        public static bool GetLock()
        {
            bool success = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LOCK_FILE));
                lockStream = new FileStream(LOCK_FILE, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                success = true;
            }
            catch
            { }

            return success;
        }

        public static void CloseStream()
        {
            if (lockStream != null)
            {
                lockStream.Close();
            }
        }
    }
}
