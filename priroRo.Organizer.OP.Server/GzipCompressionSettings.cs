/*
 * Carries gzip compression options: a minimum size in bytes, 4096 by default, and a list of text,
 * JSON and XML MIME types, both settable.
 */
using System.Collections.Generic;

#nullable disable

namespace priroRo.Organizer.OP.Server
{
    public class GzipCompressionSettings
    {
        public int MinimumBytes { get; set; } = 4096; // Default of 4KB
        public IList<string> MimeTypes { get; set; } = new List<string>
        {
            "text/plain",
            "text/html",
            "text/xml",
            "text/css",
            "application/json",
            "application/x-javascript",
            "application/atom+xml",
            "application/xml"
        };
    }
}
