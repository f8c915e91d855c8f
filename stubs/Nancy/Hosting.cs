// Stand-in for Nancy.Hosting.Self (not served by any registry): serves a Nancy bootstrapper at the
// given addresses, handing the HTTP work on to ASP.NET Core's Kestrel. As in Nancy's self host, an
// address with the host "localhost" listens on every interface, so other computers reach it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using Nancy.Bootstrapper;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly INancyBootstrapper bootstrapper;
        private readonly Uri[] baseUris;
        private WebApplication application;

        public NancyHost(INancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            this.bootstrapper = bootstrapper;
            this.baseUris = baseUris;
        }

        public void Start()
        {
            bootstrapper.Initialise();
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(baseUris.Select(u => u.IsLoopback && u.Host == "localhost" ? u.Scheme + "://+:" + u.Port : u.GetLeftPart(UriPartial.Authority)).ToArray());
            builder.WebHost.ConfigureKestrel(options => options.AllowSynchronousIO = true);
            application = builder.Build();
            application.Run(Process);
            application.StartAsync().Wait();
        }

        public void Stop()
        {
            application?.StopAsync().Wait();
        }

        public void Dispose()
        {
            Stop();
        }

        private async System.Threading.Tasks.Task Process(HttpContext http)
        {
            var body = new MemoryStream();
            await http.Request.Body.CopyToAsync(body);
            var form = new DynamicDictionary();
            if (http.Request.HasFormContentType)
            {
                http.Request.Body = new MemoryStream(body.ToArray());
                foreach (var field in await http.Request.ReadFormAsync())
                    form[field.Key] = field.Value.ToString();
            }

            // The path is split on its own slashes before unescaping, so an escaped slash stays
            // inside one segment.
            var rawTarget = http.Features.Get<IHttpRequestFeature>().RawTarget;
            var rawPath = rawTarget.Split('?')[0];
            var url = new Url
            {
                Scheme = http.Request.Scheme,
                HostName = http.Request.Host.Host,
                Port = http.Request.Host.Port,
                BasePath = string.Empty,
                Path = rawPath,
                Query = http.Request.QueryString.Value
            };
            var headers = http.Request.Headers.ToDictionary(h => h.Key, h => (IEnumerable<string>)h.Value.ToArray());
            var context = new NancyContext { Request = new Request(http.Request.Method, url, new RequestHeaders(headers), body.ToArray(), form) };

            var response = bootstrapper.Handle(context);
            http.Response.StatusCode = (int)response.StatusCode;
            http.Response.ContentType = response.ContentType;
            foreach (var header in response.Headers)
                http.Response.Headers[header.Key] = header.Value;
            response.Contents(http.Response.Body);
        }
    }
}
