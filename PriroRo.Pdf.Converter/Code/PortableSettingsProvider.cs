using System;

namespace PriroRo.Pdf.Converter.Code
{
    /// <summary>
    /// Keeps the program's own files beside the program, so it runs from any folder.
    /// </summary>
    public class PortableSettingsProvider
    {
        public string GetAppSettingsPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
