using System;
using System.IO;
using PriroRo.Organizer.ServiceLibrary;

namespace priroRo.Organizer.Backup
{
    public static class BackupHelpers
    {
        /// <summary>
        /// The service's checksum of a file (SHA1 in Base32), so equal files share one backup name.
        /// </summary>
        public static string GetChecksum(string filePath)
        {
            return priroRoService.GetChecksum(filePath);
        }

        /// <summary>
        /// The name a file is kept under in the online archive: its checksum and extension.
        /// </summary>
        public static string GetOnlineBackupFileName(string filePath)
        {
            return GetChecksum(filePath) + Path.GetExtension(filePath);
        }

        public static void DeleteNoException(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
            }
        }
    }
}
