/*
 * Answers browser-page questions about native features, and reads or stores which communication
 * configuration the application uses. The Bluetooth feature list is fixed in code. The
 * configuration is read from and written to the application configuration inherited from the base
 * class.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Common.Util;
using ArcAir.Common;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ArcAir.CefJsObjects
{
    public class CefNativeFeatures : CefObjectWithAppSettings
    {
        /// <summary>
        /// PublicationOnly lets several threads run the factory at once; the first logger stored is
        /// the one every caller then sees.
        /// </summary>
        private static readonly Lazy<ILogger> lsLogger = new Lazy<ILogger>(Log.ForContext<CefNativeFeatures>, LazyThreadSafetyMode.PublicationOnly);
        private readonly ILoggingAdapter logger;

        public CefNativeFeatures(ChromiumWebBrowser browser, IConfigurationHandler configurationHandler,
            ICommunicationFacade communicationFacade) : base(browser, configurationHandler, communicationFacade)
        {
            logger = ArcAir.Logging.LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        public string GetSupportedBluetoothFeatures()
        {
            var supportedFeatures = new List<BluetoothFeature>
            {
                BluetoothFeature.SensorDetection,
                BluetoothFeature.DatalogDownload,
                BluetoothFeature.GasCalibration
            };

            var data = new SupportedBluetoothFeatures
            {
                Features = supportedFeatures,
                Error = 0
            };

            return JsonConvert.SerializeObject(data);
        }

        public string GetCommunicationConfiguration()
        {
            try
            {
                // Returns the enum's description text via ToDescription, not its name. A failure
                // is logged as a warning and rethrown to the caller.
                return AppConfiguration.CommunicationConfiguration.ToDescription();
            }
            catch (Exception ex)
            {
                lsLogger.Value.Warning(
                    ex, $"Application constructor : unable to get communication configuration", Array.Empty<object>());
                throw;
            }
        }

        public bool SaveCommunicationConfiguration(string value)
        {
            try
            {
                // IsDefined with a string matches an enum member name exactly, so case must match
                // and numeric strings are rejected. A null value throws here, and the outer catch
                // logs and rethrows it.
                if (!Enum.IsDefined(typeof(CommunicationConfiguration), value)) return false;

                try
                {
                    var setConfiguration = (CommunicationConfiguration)Enum.Parse(typeof(CommunicationConfiguration), value);
                    // A failure while parsing or storing is logged and turned into a false result.
                    AppConfiguration.CommunicationConfiguration = setConfiguration;
                    return true;
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }

                return false;
            }
            catch (Exception ex)
            {
                lsLogger.Value.Warning(
                    ex, $"Invalid data for Setting SensorPlatform to '{value}'", Array.Empty<object>());
                throw;
            }
        }
    }
}
