/*
 * Parses an EasyHttp response's raw body text as JSON into the requested type using Json.NET.
 */
using EasyHttp.Http;
using Newtonsoft.Json;

namespace PriroRo.Organizer.OnPremiseDataAccess
{
    public static class HttpResponseExtensions
    {
        public static T Deserialize<T>(this HttpResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.RawText);
        }
    }
}
