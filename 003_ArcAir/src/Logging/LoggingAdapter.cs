/*
 * Implements ILoggingAdapter on top of Serilog's global Log.Logger. Level checks go through a
 * lazily created context logger. Each write method returns early when its level is off; otherwise
 * it adds a ServiceEncrypted property and forwards the template and values. Four feature flags
 * read booleans from the application settings and cache them, and Debug also prefixes the message
 * with the calling method's name.
 */
using Arc.Common.Interfaces;
using Serilog;
using Serilog.Context;

using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace ArcAir.Logging
{
    internal class LoggingAdapter : ILoggingAdapter
    {
        /// <summary>
        /// Three of the four cached flags are static and shared by every adapter, so each is read
        /// from configuration once per process. The mobile connection flag belongs to the instance,
        /// so each new adapter reads its setting again.
        /// </summary>
        private static bool? _isDevicesScanPerformanceLoggingEnabled;
        private bool? _isMobileConnectionEnhancedLoggingEnabled;
        private static bool? _isDevicesScanningEnhancedLoggingEnabled;
        private static bool? _isFwUpdateEnhancedLoggingEnabled;

        /// <summary>
        /// The lazy logger is built on first access from the Log.Logger of that moment; the factory
        /// constructor sets Log.Logger before handing out any adapter. PublicationOnly lets racing
        /// threads each build a value, but only one value is kept.
        /// </summary>
        private static readonly Lazy<ILogger> Logger =
            new Lazy<ILogger>(Log.ForContext<LoggingAdapter>, LazyThreadSafetyMode.PublicationOnly);

        public bool IsDevicesScanPerformanceLoggingEnabled()
        {
            if (_isDevicesScanPerformanceLoggingEnabled.HasValue)
            {
                return _isDevicesScanPerformanceLoggingEnabled.Value;
            }
            _isDevicesScanPerformanceLoggingEnabled = IsKeyEnabled(@"DEVICES_SCANING_PERFORMANCE_LOGGING");

            return _isDevicesScanPerformanceLoggingEnabled.Value;
        }

        public bool IsMobileConnectionEnhancedLoggingEnabled()
        {
            if (_isMobileConnectionEnhancedLoggingEnabled.HasValue)
            {
                return _isMobileConnectionEnhancedLoggingEnabled.Value;
            }

            _isMobileConnectionEnhancedLoggingEnabled = IsKeyEnabled(@"MOBILE_CONNECTION_ENHANCED_LOGGING");

            return _isMobileConnectionEnhancedLoggingEnabled.Value;
        }

        public bool IsDevicesScanningEnhancedLoggingEnabled()
        {
            if (_isDevicesScanningEnhancedLoggingEnabled.HasValue)
            {
                return _isDevicesScanningEnhancedLoggingEnabled.Value;
            }
            _isDevicesScanningEnhancedLoggingEnabled = IsKeyEnabled(@"DEVICES_SCANNING_ENHANCED_LOGGING");

            return _isDevicesScanningEnhancedLoggingEnabled.Value;
        }

        public bool IsFwUpdateEnhancedLoggingEnabled()
        {
            if (_isFwUpdateEnhancedLoggingEnabled.HasValue)
            {
                return _isFwUpdateEnhancedLoggingEnabled.Value;
            }

            _isFwUpdateEnhancedLoggingEnabled = IsKeyEnabled(@"FW_UPDATE_ENHANCED_LOGGING");

            return _isFwUpdateEnhancedLoggingEnabled.Value;
        }

        public bool IsVerboseEnabled()
        {
            // The factory sets the minimum level to Verbose, so every check returns true, and the
            // main file sink does the filtering down to Warning and above.
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Verbose);
        }

        public bool IsDebugEnabled()
        {
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Debug);
        }

        public bool IsWarningEnabled()
        {
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning);
        }

        public bool IsErrorEnabled()
        {
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Error);
        }

        public bool IsInformationEnabled()
        {
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Information);
        }

        public bool IsFatalEnabled()
        {
            return Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Fatal);
        }

        public IDisposable PushProperty(string name, object value)
        {
            // Pushed properties reach events only because the factory enables
            // Enrich.FromLogContext. Disposing the returned object removes the property again.
            return LogContext.PushProperty(name, value);
        }

        public void Verbose(string message, params object[] propertyValues)
        {
            if (!IsVerboseEnabled())
            {
                return;
            }

            // ServiceEncrypted is attached to every event, whether it is true or false.
            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Verbose(message, propertyValues);
        }

        public void Debug(string message, params object[] propertyValues)
        {
            if (!IsDebugEnabled())
            {
                return;
            }

            // Frame 0 is this method and frame 1 is its caller, whose full type name and method
            // name prefix the template. Called through CefLogging.Debug, the message becomes
            // "ArcAir.Logging.CefLogging.Debug " followed by the original text. With no caller
            // frame or no method, the message is passed on unchanged.
            var newMessage = new StringBuilder();
            var st = new StackTrace();

            if (st.FrameCount > 1)
            {
                var sf = st.GetFrame(1);

                var mb = sf.GetMethod();

                if (mb != null)
                {
                    if (mb.DeclaringType?.FullName != null)
                    {
                        newMessage.Append(mb.DeclaringType.FullName);
                        newMessage.Append(".");
                    }

                    newMessage.Append(mb.Name);
                    newMessage.Append(" ");
                }
            }

            newMessage.Append(message);

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Debug(newMessage.ToString(), propertyValues);
        }

        public void Warning(string message, params object[] propertyValues)
        {
            if (!IsWarningEnabled())
            {
                return;
            }

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Warning(message, propertyValues);
        }

        public void Information(string message, params object[] propertyValues)
        {
            if (!IsInformationEnabled())
            {
                return;
            }

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Information(message, propertyValues);
        }

        public void Error(string message, params object[] propertyValues)
        {
            if (!IsErrorEnabled())
            {
                return;
            }

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Error(message, propertyValues);
        }

        public void Error(Exception ex, string message, params object[] propertyValues)
        {
            if (!IsErrorEnabled())
            {
                return;
            }

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Error(ex, message, propertyValues);
        }

        public void Fatal(string message, params object[] propertyValues)
        {
            if (!IsFatalEnabled())
            {
                return;
            }

            Log.Logger.ForContext("ServiceEncrypted", IsServiceEncrypted(propertyValues)).Fatal(message, propertyValues);
        }

        /// <summary>
        /// A missing or empty setting gives false, and so does any text that bool.TryParse rejects,
        /// since it sets result to false on failure. For example, "True" and " true " give true,
        /// while "1" or "yes" give false.
        /// </summary>
        private static bool IsKeyEnabled(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            var result = false;

            var appSetting = ConfigurationManager.AppSettings[key];

            if (!string.IsNullOrEmpty(appSetting))
            {
                bool.TryParse(appSetting, out result);
            }

            return result;
        }

        /// <summary>
        /// Returns true when any value is a BaseLogType instance; a null array gives false.
        /// </summary>
        private bool IsServiceEncrypted(object[] propertyValues)
        {
            return propertyValues != null && propertyValues.Any(o => o is BaseLogType);
        }
    }
}
