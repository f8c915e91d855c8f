// Stand-in for Owin, Microsoft.Owin.Hosting and the Hangfire dashboard extension for OWIN (not
// served by any registry). WebApp.Start hosts the startup class's Configuration(IAppBuilder) on
// ASP.NET Core's Kestrel at the given address, and UseHangfireDashboard hands on to the served
// Hangfire.AspNetCore dashboard over the configured Hangfire storage.
using System;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IApplicationBuilder Application { get; }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        private class AppBuilder : IAppBuilder
        {
            public IApplicationBuilder Application { get; set; }
        }

        public static IDisposable Start<TStartup>(string url)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.Services.AddHangfire(configuration => { });
            var application = builder.Build();
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration").Invoke(startup, new object[] { new AppBuilder { Application = application } });
            application.StartAsync().Wait();
            return application;
        }
    }
}

namespace Hangfire
{
    public static class OwinAppBuilderExtensions
    {
        public static IAppBuilder UseHangfireDashboard(this IAppBuilder builder, string pathMatch)
        {
            builder.Application.UseHangfireDashboard(pathMatch, new DashboardOptions(), JobStorage.Current);
            return builder;
        }
    }
}
