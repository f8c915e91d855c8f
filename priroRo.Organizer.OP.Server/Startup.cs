using Hangfire;
using Owin;

namespace priroRo.Organizer.OP.Server
{
    public class Startup
    {
        /// <summary>
        /// An empty path mounts the dashboard at the root of the OWIN host, which is localhost port
        /// 5620.
        /// </summary>
        public void Configuration(IAppBuilder appBuilder)
        {
            // Make sure the "Hangfire.AspNet" NuGet is installed on your project in
            // order to get "UseHangfireDashboard" extension method on "IAppBuilder".
            appBuilder.UseHangfireDashboard("");
        }
    }
}
