/*
 * Logging contracts: a factory hands out one adapter per type, and the adapter offers level
 * checks, scoped properties and message-template calls with values.
 */
using System;

namespace Arc.Common.Interfaces
{
    /// <summary>
    /// A logger handed to the communication libraries; the program implements it on Serilog.
    /// </summary>
    public interface ILoggingAdapter
    {
        /// <summary>
        /// These first four checks switch on extra logging for particular areas, separate from the
        /// level checks that follow.
        /// </summary>
        bool IsDevicesScanPerformanceLoggingEnabled();
        bool IsMobileConnectionEnhancedLoggingEnabled();
        bool IsDevicesScanningEnhancedLoggingEnabled();
        bool IsFwUpdateEnhancedLoggingEnabled();
        bool IsVerboseEnabled();
        bool IsDebugEnabled();
        bool IsWarningEnabled();
        bool IsErrorEnabled();
        bool IsInformationEnabled();
        bool IsFatalEnabled();
        IDisposable PushProperty(string name, object value);
        void Verbose(string message, params object[] propertyValues);
        void Debug(string message, params object[] propertyValues);
        void Warning(string message, params object[] propertyValues);
        void Information(string message, params object[] propertyValues);
        void Error(string message, params object[] propertyValues);
        /// <summary>
        /// This is the only overload that takes an exception; the other levels take just a template
        /// and values.
        /// </summary>
        void Error(Exception ex, string message, params object[] propertyValues);
        void Fatal(string message, params object[] propertyValues);
    }

    /// <summary>
    /// Hands out a logger for a class.
    /// </summary>
    public interface ILoggingFactory
    {
        /// <summary>
        /// GlobalExceptionHandler passes its own type here.
        /// </summary>
        ILoggingAdapter GetLoggingAdapter(Type type);
    }
}
