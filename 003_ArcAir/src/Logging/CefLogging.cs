/*
 * Gives callers a logger that tags each message with a source, written as "Host:" plus a class
 * name, and with a method name. Each method pushes both values onto the Serilog log context for
 * one call and writes at its own level through a LoggingAdapter. The values are popped again when
 * the using blocks end.
 */
using Arc.Common.Interfaces;

namespace ArcAir.Logging
{
    public class CefLogging
    {
        private readonly ILoggingAdapter logger;

        public CefLogging()
        {
            logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        /// <summary>
        /// logTypes has static type object, so it reaches the adapter's params array as a single
        /// element, even when it is null. If it is a BaseLogType, the adapter marks the event
        /// ServiceEncrypted.
        /// </summary>
        public void Verbose(string logMessage, string className, string methodName, object logTypes = null)
        {
            // Both file sinks print these properties through the {Source} and {MethodName} slots
            // of their output template. Once the properties are disposed, later events from the
            // same context no longer carry them.
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Verbose(logMessage, logTypes);
            }
        }

        public void Debug(string logMessage, string className, string methodName, object logTypes = null)
        {
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Debug(logMessage, logTypes);
            }
        }

        public void Information(string logMessage, string className, string methodName, object logTypes = null)
        {
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Information(logMessage, logTypes);
            }
        }

        public void Warning(string logMessage, string className, string methodName, object logTypes = null)
        {
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Warning(logMessage, logTypes);
            }
        }

        public void Error(string logMessage, string className, string methodName, object logTypes = null)
        {
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Error(logMessage, logTypes);
            }
        }

        public void Fatal(string logMessage, string className, string methodName, object logTypes = null)
        {
            using (logger.PushProperty("Source", @"Host:" + className))
            using (logger.PushProperty("MethodName", methodName))
            {
                logger.Fatal(logMessage, logTypes);
            }
        }
    }
}
