/*
 * Fills a document's Thumbnail from its .thumb file in the configured document directory, or from
 * a built-in image when that file is missing.
 */
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL.Properties;
using System.IO;
using System.Linq;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Call this after a load, because the thumbnail is never stored in the database.
        /// </summary>
        public static void AddDocumentThumbnail(this Document doc)
        {
            var thumbNailFile = Path.Combine(priroRoOrganizerConfiguration.Instance.DocumentDirectoryPath, doc.ThumbnailFileName);
            if (File.Exists(thumbNailFile))
            {
                doc.Thumbnail = File.ReadAllBytes(thumbNailFile);
            }
            else
            {
                // The stored default image is already PNG bytes.
                doc.Thumbnail = Resource.Document;
            }
        }
    }
}
