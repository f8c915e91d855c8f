using Nancy;
using Nancy.Bootstrapper;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace priroRo.Organizer.OP.Server
{
    /// <summary>
    /// Compresses a response with gzip when the request accepts gzip, the response's MIME type is
    /// in the settings' list and its body has at least MinimumBytes.
    /// </summary>
    public static class GzipCompression
    {
        public static void EnableGzipCompression(IPipelines pipelines)
        {
            var settings = new GzipCompressionSettings();
            pipelines.AfterRequest.AddItemToEndOfPipeline(context => Compress(context, settings));
        }

        private static void Compress(NancyContext context, GzipCompressionSettings settings)
        {
            var response = context.Response;
            if (response == null || !context.Request.Headers.AcceptEncoding.Contains("gzip") || response.Headers.ContainsKey("Content-Encoding"))
                return;
            var mimeType = (response.ContentType ?? string.Empty).Split(';')[0].Trim();
            if (!settings.MimeTypes.Contains(mimeType))
                return;

            var body = new MemoryStream();
            response.Contents(body);
            var bytes = body.ToArray();
            if (bytes.Length < settings.MinimumBytes)
            {
                response.Contents = stream => stream.Write(bytes, 0, bytes.Length);
                return;
            }
            response.Headers["Content-Encoding"] = "gzip";
            response.Contents = stream =>
            {
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
            };
        }
    }
}
