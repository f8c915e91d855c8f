/*
 * Builds restore identifiers from GUIDs: uppercase 32-digit hex storage names, and a PriroRo ID
 * from a GUID's last twelve hex digits.
 */
using System;

namespace priroRo.Organizer.Restore
{
    internal static class RestoreHelpers
    {
        public static String GenerateDocumentStorageName()
        {
            return Guid.NewGuid().ToString("N").ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        }
        public static String GetPriroroIdFromGuid(Guid ID)
        {
            return ID.ToString().Substring(24, 12).ToUpper();
        }
    }
}
