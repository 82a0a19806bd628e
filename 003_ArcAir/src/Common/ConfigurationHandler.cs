/*
 * Builds one private ApplicationConfiguration in the constructor, reading the communication choice
 * and three integer timing values from the program's appSettings, and GetAppConfiguration hands
 * out that instance. The timing values are fixed from then on; only the communication choice can
 * change, and its setter writes the config file first and the in-memory value after.
 */
using System;
using System.Configuration;
using Arc.Common.Interfaces;
using Arc.Communication.Common.Interfaces;

namespace ArcAir.Common
{
    /// <summary>
    /// Reads the application configuration from the program's appSettings once; every caller of
    /// GetAppConfiguration gets the same object, so a saved communication configuration is seen by all.
    /// </summary>
    public class ConfigurationHandler : IConfigurationHandler
    {
        /// <summary>
        /// Enum.TryParse also accepts a number here, e.g. "1" reads as Uwp.
        /// </summary>
        private const string KeyCommunicationConfiguration = "COMMUNICATION_CONFIGURATION";
        /// <summary>
        /// Each timing key goes through ReadInt, so a missing or non-numeric value becomes 0.
        /// </summary>
        private const string KeyTimeOutWriteToMobile = "TIME_OUT_MOBILE_CONNECTION_WRITE_TO_MOBILE_OPERATION";
        private const string KeyWaitCounterReadFromMobile = "WAIT_COUNTER_MOBILE_CONNECTION_READ_FROM_MOBILE_OPERATION";
        private const string KeySleepTimeReadFromMobile = "SLEEP_TIME_MOBILE_CONNECTION_READ_FROM_MOBILE_OPERATION";

        private readonly ApplicationConfiguration appConfiguration;

        public ConfigurationHandler(ILoggingFactory loggingFactory)
        {
            appConfiguration = new ApplicationConfiguration(loggingFactory.GetLoggingAdapter(GetType()));
        }

        public IApplicationConfiguration GetAppConfiguration()
        {
            return appConfiguration;
        }

        /// <summary>
        /// TryParse sets value to 0 when it fails, so a missing key (null) or "abc" gives 0, while
        /// "30" gives 30.
        /// </summary>
        private static int ReadInt(string key)
        {
            int.TryParse(ConfigurationManager.AppSettings[key], out int value);
            return value;
        }

        private class ApplicationConfiguration : IApplicationConfiguration
        {
            private readonly ILoggingAdapter logger;
            private CommunicationConfiguration communicationConfiguration;

            public ApplicationConfiguration(ILoggingAdapter logger)
            {
                this.logger = logger;
                // A missing or unknown value means USB, as MainWindow treats every value but Uwp.
                Enum.TryParse(ConfigurationManager.AppSettings[KeyCommunicationConfiguration], out communicationConfiguration);
                // The values are copied into a new object here, so later edits of appSettings are
                // not seen by it.
                MobileCommunicationTimeOuts = new MobileCommunicationTimeOuts
                {
                    TimeOutMobileConnectionWriteToMobileOperation = ReadInt(KeyTimeOutWriteToMobile),
                    WaitCounterMobileConnectionReadFromMobileOperation = ReadInt(KeyWaitCounterReadFromMobile),
                    SleepTimeMobileConnectionReadFromMobileOperation = ReadInt(KeySleepTimeReadFromMobile)
                };
            }

            public IMobileCommunicationTimeOuts MobileCommunicationTimeOuts { get; }

            /// <summary>
            /// Setting it writes the value to the program's config file; it takes effect on the next start.
            /// </summary>
            public CommunicationConfiguration CommunicationConfiguration
            {
                get { return communicationConfiguration; }
                set
                {
                    // OpenExeConfiguration edits the running program's own config file, not a
                    // working-folder file of ConfigurationFileHelper.
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // Removing first makes Add write one fresh entry whether or not the key
                    // existed.
                    config.AppSettings.Settings.Remove(KeyCommunicationConfiguration);
                    config.AppSettings.Settings.Add(KeyCommunicationConfiguration, value.ToString());
                    config.Save(ConfigurationSaveMode.Modified);
                    // Drops the cached section, so later ConfigurationManager.AppSettings reads in
                    // this process return the saved value.
                    ConfigurationManager.RefreshSection("appSettings");
                    // Set only after Save returned; if Save throws, the old choice stays in
                    // memory.
                    communicationConfiguration = value;
                    logger.Information("Communication configuration saved: {0}", value);
                }
            }
        }
    }
}
