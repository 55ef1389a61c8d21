/*
 * Starts the service MobiGameUpdater when it is not running. Any failure, including a missing
 * service, is logged and never thrown.
 */
using log4net;
using System;
using System.Reflection;
using System.ServiceProcess;

namespace Downloader
{
    /// <summary>
    /// Keeps the emulator's updater service running.
    /// </summary>
    static class UpdaterChecker
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string UpdaterServiceName = "MobiGameUpdater";

        public static void CheckUpdaterService()
        {
            try
            {
                using (var service = new ServiceController(UpdaterServiceName))
                {
                    // Any status other than Running, StartPending included, leads to Start. Start
                    // does not wait for the service to be running.
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        log.Info(string.Format("Starting the service '{0}'.", UpdaterServiceName));
                        service.Start();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Can't check the service '{0}'.", UpdaterServiceName), e);
            }
        }
    }
}
