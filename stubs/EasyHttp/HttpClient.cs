// Stand-in for EasyHttp (not served by any registry): a synchronous HTTP client over
// System.Net.Http with only the members this product calls. Bodies are written as JSON (Json.NET)
// or as form fields; a query object's property values become path segments, in property order,
// when ParametersAsSegments is set, and a query string otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using EasyHttp.Infrastructure;
using Newtonsoft.Json;

namespace EasyHttp.Http
{
    public class HttpRequest
    {
        internal readonly Dictionary<string, string> ExtraHeaders = new Dictionary<string, string>();

        public string UserAgent { get; set; }
        public string Accept { get; set; }
        public bool ParametersAsSegments { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public void AddExtraHeader(string header, string value)
        {
            ExtraHeaders[header] = value;
        }
    }

    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; internal set; }
        public string StatusDescription { get; internal set; }
        public string RawText { get; internal set; }

        public dynamic DynamicBody
        {
            get { return JsonConvert.DeserializeObject<dynamic>(RawText); }
        }
    }

    public class HttpClient
    {
        private readonly string baseUri;

        public HttpClient(string baseUri)
        {
            this.baseUri = baseUri.TrimEnd('/');
        }

        public HttpRequest Request { get; } = new HttpRequest();
        public bool ThrowExceptionOnHttpError { get; set; }

        public HttpResponse Get(string uri, object query = null)
        {
            return Send(HttpMethod.Get, uri, null, null, query);
        }

        public HttpResponse Post(string uri, object data, string contentType, object query = null)
        {
            return Send(HttpMethod.Post, uri, data, contentType, query);
        }

        public HttpResponse Put(string uri, object data, string contentType, object query = null)
        {
            return Send(HttpMethod.Put, uri, data, contentType, query);
        }

        public HttpResponse Delete(string uri, object query = null)
        {
            return Send(HttpMethod.Delete, uri, null, null, query);
        }

        private HttpResponse Send(HttpMethod method, string uri, object data, string contentType, object query)
        {
            var request = new HttpRequestMessage(method, baseUri + uri + QueryText(query));
            if (!string.IsNullOrEmpty(Request.UserAgent))
                request.Headers.TryAddWithoutValidation("User-Agent", Request.UserAgent);
            if (!string.IsNullOrEmpty(Request.Accept))
                request.Headers.TryAddWithoutValidation("Accept", Request.Accept);
            foreach (var header in Request.ExtraHeaders)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (data != null)
            {
                request.Content = contentType == "application/x-www-form-urlencoded"
                    ? (HttpContent)new FormUrlEncodedContent(Values(data).Select(v => new KeyValuePair<string, string>(v.Key, Convert.ToString(v.Value))))
                    : new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, contentType ?? "application/json");
            }

            using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMilliseconds(Request.Timeout) })
            using (var response = client.SendAsync(request).GetAwaiter().GetResult())
            {
                var result = new HttpResponse
                {
                    StatusCode = response.StatusCode,
                    StatusDescription = response.ReasonPhrase,
                    RawText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                };
                if (ThrowExceptionOnHttpError && (int)response.StatusCode >= 400)
                    throw new HttpException(response.StatusCode, response.ReasonPhrase);
                return result;
            }
        }

        private string QueryText(object query)
        {
            if (query == null)
                return string.Empty;
            var values = Values(query).ToList();
            if (Request.ParametersAsSegments)
                return string.Concat(values.Select(v => "/" + Uri.EscapeDataString(Convert.ToString(v.Value))));
            return "?" + string.Join("&", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(Convert.ToString(v.Value))));
        }

        private static IEnumerable<KeyValuePair<string, object>> Values(object data)
        {
            return data.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(data)));
        }
    }
}

namespace EasyHttp.Infrastructure
{
    public class HttpException : Exception
    {
        public HttpException(HttpStatusCode statusCode, string statusDescription)
            : base(string.Format("{0} {1}", (int)statusCode, statusDescription))
        {
            StatusCode = statusCode;
            StatusDescription = statusDescription;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public string StatusDescription { get; private set; }
    }
}
