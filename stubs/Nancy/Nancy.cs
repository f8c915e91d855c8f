// Stand-in for Nancy 1.x (not served by any registry): requests, responses and the dynamic
// dictionaries that route parameters and form fields come in. Only the members this product calls.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;
using Nancy.Security;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        Created = 201,
        Accepted = 202,
        NoContent = 204,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        MethodNotAllowed = 405,
        Conflict = 409,
        ExpectationFailed = 417,
        InternalServerError = 500
    }

    public class Url
    {
        public string Scheme { get; set; }
        public string HostName { get; set; }
        public int? Port { get; set; }
        public string BasePath { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }

        public override string ToString()
        {
            return Scheme + "://" + HostName + (Port.HasValue ? ":" + Port : "") + BasePath + Path + Query;
        }
    }

    public class RequestHeaders
    {
        private readonly IDictionary<string, IEnumerable<string>> headers;

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            this.headers = new Dictionary<string, IEnumerable<string>>(headers, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<string> this[string name]
        {
            get { return headers.TryGetValue(name, out var values) ? values : Enumerable.Empty<string>(); }
        }

        public string UserAgent { get { return this["User-Agent"].FirstOrDefault() ?? string.Empty; } }

        public string Authorization { get { return this["Authorization"].FirstOrDefault() ?? string.Empty; } }

        public IEnumerable<string> AcceptEncoding
        {
            get { return this["Accept-Encoding"].SelectMany(v => v.Split(',')).Select(v => v.Split(';')[0].Trim()); }
        }
    }

    public class Request
    {
        public Request(string method, Url url, RequestHeaders headers, byte[] body, DynamicDictionary form)
        {
            Method = method;
            Url = url;
            Headers = headers;
            Body = new MemoryStream(body, false);
            Form = form;
        }

        public string Method { get; private set; }
        public Url Url { get; private set; }
        public RequestHeaders Headers { get; private set; }
        public Stream Body { get; private set; }
        public dynamic Form { get; private set; }
        public string Path { get { return Url.Path; } }
    }

    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Contents = stream => { };
            ContentType = "text/html";
        }

        public HttpStatusCode StatusCode { get; set; }
        public string ContentType { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public Action<Stream> Contents { get; set; }

        public static implicit operator Response(HttpStatusCode statusCode)
        {
            return new Response { StatusCode = statusCode };
        }

        public static implicit operator Response(string contents)
        {
            var bytes = Encoding.UTF8.GetBytes(contents ?? string.Empty);
            return new Response { ContentType = "text/plain; charset=utf-8", Contents = stream => stream.Write(bytes, 0, bytes.Length) };
        }
    }

    public static class ResponseExtensions
    {
        public static Response WithHeader(this Response response, string header, string value)
        {
            response.Headers[header] = value;
            return response;
        }

        public static Response AsAttachment(this Response response, string fileName)
        {
            return response.WithHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
        }
    }

    public static class MimeTypes
    {
        private static readonly FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();

        public static string GetMimeType(string fileName)
        {
            return provider.TryGetContentType(fileName, out var mimeType) ? mimeType : "application/octet-stream";
        }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
        public IUserIdentity CurrentUser { get; set; }
    }

    /// <summary>
    /// Named values read as dynamic members; a missing name gives an empty value.
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            get { return new DynamicDictionaryValue(values.TryGetValue(name, out var value) ? value : null); }
            set { values[name] = value; }
        }

        public IEnumerable<string> Keys { get { return values.Keys; } }

        public bool ContainsKey(string name)
        {
            return values.ContainsKey(name);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }
    }

    /// <summary>
    /// A route parameter or form value; converts to the type it is assigned to.
    /// </summary>
    public class DynamicDictionaryValue : DynamicObject
    {
        public DynamicDictionaryValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public object ConvertTo(Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (Value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(Value))
                return Value;
            var text = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            if (target == typeof(Guid))
                return Guid.Parse(text);
            if (target.IsEnum)
                return Enum.Parse(target, text, true);
            return Convert.ChangeType(text, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = ConvertTo(binder.Type);
            return true;
        }

        public override string ToString()
        {
            return Value == null ? null : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static implicit operator string(DynamicDictionaryValue value) { return value.ToString(); }
        public static implicit operator Guid(DynamicDictionaryValue value) { return (Guid)value.ConvertTo(typeof(Guid)); }
        public static implicit operator int(DynamicDictionaryValue value) { return (int)value.ConvertTo(typeof(int)); }
        public static implicit operator long(DynamicDictionaryValue value) { return (long)value.ConvertTo(typeof(long)); }
        public static implicit operator bool(DynamicDictionaryValue value) { return (bool)value.ConvertTo(typeof(bool)); }
    }
}

namespace Nancy.Responses
{
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = stream =>
            {
                using (var content = source())
                {
                    content.CopyTo(stream);
                }
            };
        }
    }
}

namespace Nancy.Json
{
    public static class JsonSettings
    {
        /// <summary>
        /// False writes JSON property names in camel case, true keeps the names as they are.
        /// </summary>
        public static bool RetainCasing { get; set; }
    }
}
