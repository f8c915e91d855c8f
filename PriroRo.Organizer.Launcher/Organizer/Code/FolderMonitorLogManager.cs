/*
 * Creates a dedicated NLog LogFactory from FolderMonitorNLog.config in the executing assembly's
 * folder, once, in the static constructor. It also hooks process exit and domain unload to drop
 * that factory's configuration at shutdown.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;
using NLog.Common;
using NLog.Config;

namespace PriroRo.Organizer.Code
{
    class FolderMonitorLogManager
    {
        public static readonly LogFactory Instance;

        private static string GetNLogConfigFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FolderMonitorNLog.config");
        }

        static FolderMonitorLogManager()
        {
            Instance = new LogFactory(new XmlLoggingConfiguration(GetNLogConfigFilePath()));
            // A failure to hook the events only goes to NLog's internal log, so the factory stays
            // usable.
            try
            {
                SetupTerminationEvents();
            }
            catch (Exception ex)
            {
                InternalLogger.Warn("NLog could not set up shutdown events during initialization", ex);
            }
        }

        #region configuration cleanup, prevents some InvalidOperationException during shutdown

        static private void SetupTerminationEvents()
        {
            AppDomain.CurrentDomain.ProcessExit += TurnOffLogging;
            AppDomain.CurrentDomain.DomainUnload += TurnOffLogging;
        }

        static private void TurnOffLogging(object sender, EventArgs args)
        {
            InternalLogger.Info("Flushing NLog...");
            // Clearing Configuration closes the factory's active configuration and its targets
            // before the process goes away.
            Instance.Configuration = null;
            InternalLogger.Info("NLog flush complete");
        }

        #endregion
    }
}
