/*
 * Logs a snapshot of the machine's hardware and settings by querying the WMI classes for the
 * operating system, processors, physical memory and computer system. Each query runs in its own
 * try block, so a failure is logged as a warning and the next query still runs. The records are
 * written at Information level, which the factory's configuration sends only to the debug file.
 */
using Arc.Common.Interfaces;

using System;
using System.Globalization;
using System.Management;

namespace ArcAir.Logging
{
    public class LoggingHelper
    {
        private readonly ILoggingAdapter logger;

        private static LoggingHelper _loggingHelper;

        public LoggingHelper()
        {
            logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        private static readonly object LockObject = new object();

        /// <summary>
        /// The instance is created lazily under a lock, but the public constructor still allows
        /// separate instances, which share the same global logger.
        /// </summary>
        public static LoggingHelper Instance
        {
            get
            {
                lock (LockObject)
                {
                    return _loggingHelper ?? (_loggingHelper = new LoggingHelper());
                }
            }
        }

        #region Public methods
        /// <summary>
        /// The order of the four calls sets the order of the lines in the log, and no call depends
        /// on another's result.
        /// </summary>
        public void LogSystemInformation()
        {
            LogOsInformation();
            LogCpuInformation();
            LogMemoryInformation();
            LogEnvironmentInformation();
        }

        #endregion

        #region Private methods

        private void LogOsInformation()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT Caption, ServicePackMajorVersion, ServicePackMinorVersion FROM Win32_OperatingSystem");

                foreach (ManagementBaseObject os in searcher.Get())
                {
                    logger.Information("OS: {@Caption}, ServicePackMajorVersion:{@ServicePackMajorVersion}, ServicePackMinorVersion: {@ServicePackMinorVersion}", os["Caption"], os["ServicePackMajorVersion"], os["ServicePackMinorVersion"]);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, "LogOsInformation");
            }
        }

        private void LogCpuInformation()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("select * from Win32_Processor");

                // One line is written per returned object, so a machine with two processor
                // packages logs two CPU lines.
                foreach (ManagementBaseObject cpu in searcher.Get())
                {
                    logger.Information("CPU: {@Caption} NumberOfCores: {@NumberOfCores}", cpu["Caption"], cpu["NumberOfCores"]);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, "LogCpuInformation");
            }
        }

        private void LogMemoryInformation()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(new ObjectQuery("select * from CIM_PhysicalMemory"));

                // Each installed memory module is a separate object, so each one gets its own RAM
                // line, with its capacity in bytes.
                foreach (ManagementBaseObject ram in searcher.Get())
                {
                    logger.Information("RAM: {@Manufacturer}, {@Capacity} {@PartNumber}", ram["Manufacturer"], ram["Capacity"], ram["PartNumber"]);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, "LogMemoryInformation");
            }
        }

        private void LogEnvironmentInformation()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("Select * from Win32_computersystem");

                foreach (ManagementBaseObject compSys in searcher.Get())
                {
                    logger.Information("Environment: {@Caption}, SystemType: {SystemType}", compSys["Caption"], compSys["SystemType"]);

                    // The region and culture values come from .NET rather than WMI, yet they sit
                    // inside the loop, so they repeat for every computer-system object returned.
                    logger.Information("Environment: HomeLocation: {@HomeLocation}, CurrentUICulture: {CurrentUICulture}, CurrentCulture: {CurrentCulture}", RegionInfo.CurrentRegion.EnglishName, CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                logger.Warning(ex.Message, "LogEnvironmentInformation");
            }
        }
        #endregion
    }
}
