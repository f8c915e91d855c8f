/*
 * Classifies a file by its name's extension alone, never reading content. Each check compares
 * Path.GetExtension against fixed lowercase extensions, ordinal and ignoring case;
 * FileIsOfficeFormat ORs the Word, Excel and PowerPoint checks.
 */
using System;
using System.IO;

namespace PriroRo.Organizer.IDataAccess
{    
    public static class Utilities
    {
        /// <summary>
        /// Nine picture extensions count; "Scan.JPG" yields ".JPG", which matches ".jpg" ignoring
        /// case, so it returns true. The extension is recomputed for each comparison and evaluation
        /// stops at the first match.
        /// </summary>
        public static bool FileIsPictureFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".bmp", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".dib", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".jpg", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".jpeg", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".jpe", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".gif", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".tif", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".tiff", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".png", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Only the last extension counts: "report.jpg.pdf" gives ".pdf" and passes, while
        /// "report.pdf.bak" fails.
        /// </summary>
        public static bool FileIsPdfFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".pdf", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// A null name gives a null extension, which String.Compare ranks below any string, so this
        /// and the other checks return false.
        /// </summary>
        public static bool FileIsXpsFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".xps", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Legacy and XML-based Word extensions count; ".docm" does not.
        /// </summary>
        public static bool FileIsWordFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".doc", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".docx", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// A name with no dot, such as "budget", gives an empty extension and returns false.
        /// </summary>
        public static bool FileIsExcelFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool FileIsPowerPointFormat(string fileName)
        {
            return String.Compare(Path.GetExtension(fileName), ".ppt", StringComparison.OrdinalIgnoreCase) == 0 ||
                   String.Compare(Path.GetExtension(fileName), ".pptx", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Short-circuits on the first true check, so a ".docx" name never runs the Excel or
        /// PowerPoint tests.
        /// </summary>
        public static bool FileIsOfficeFormat(string fileName)
        {
            return FileIsWordFormat(fileName) || FileIsExcelFormat(fileName) || FileIsPowerPointFormat(fileName);
        }
    }
}
