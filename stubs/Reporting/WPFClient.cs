// Stand-in for the vendor's telemetry client (priroRo.Organizer.Reporting.Clients.WPFClient), a
// reporting service that is not rebuilt here: what would be sent is written to the NLog log.
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace priroRo.Organizer.Reporting.Clients
{
    public static class WPFClient
    {
        private static readonly Logger logger = LogManager.GetLogger("Telemetry");

        public static void Start(string appKey, string appName, string version)
        {
            logger.Info("Telemetry started for {0} {1}", appName, version);
        }

        public static void ReportException(Exception exception)
        {
            logger.Error(exception, "Reported exception");
        }

        public static void Event(string name, Dictionary<string, string> properties, Dictionary<string, double> metrics)
        {
            logger.Info("Event {0} {1} {2}", name,
                string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)),
                string.Join(", ", (metrics ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value)));
        }
    }
}
