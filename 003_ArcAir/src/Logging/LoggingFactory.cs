/*
 * Configures Serilog's global logger once, on first access to the singleton, and hands out
 * adapters that all write through it.
 */
using Arc.Common.Interfaces;

using Serilog;
using Serilog.Sinks.File;

using System;
using System.Configuration;

namespace ArcAir.Logging
{
    internal class LoggingFactory : ILoggingFactory
    {
        // Serilog's default line with the Source and MethodName that CefLogging and the other loggers push.
        private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Source} {MethodName} {Message:lj}{NewLine}{Exception}";

        private static ILoggingFactory _instance;

        /// <summary>
        /// LOG_DIRECTORY is joined to the file names by plain concatenation, so it needs a trailing
        /// separator: C:\Logs\ gives C:\Logs\ArcAir.txt, and a missing setting leaves both paths
        /// relative. The main file takes Warning and above and rolls daily, while the debug file
        /// takes every level and rolls hourly. Both files also roll at 20971520 bytes, which is 20
        /// × 1024 × 1024.
        /// </summary>
        private LoggingFactory()
        {
            var logFileDirectory = ConfigurationManager.AppSettings["LOG_DIRECTORY"];

            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                 .Enrich.FromLogContext()
                .WriteTo.Logger(configure => configure.WriteTo.File(
                        logFileDirectory + "ArcAir.txt",
                        restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Warning,
                        rollingInterval: RollingInterval.Day,
                        fileSizeLimitBytes: 20971520, // 20 MB
                        rollOnFileSizeLimit: true,
                        outputTemplate: OutputTemplate
                    ))
                .WriteTo.Logger(configure => configure.MinimumLevel.Verbose().WriteTo.File(
                         logFileDirectory + "debug\\ArcAir - debug_.txt",
                        rollingInterval: RollingInterval.Hour,
                        fileSizeLimitBytes: 20971520, // 20 MB
                        rollOnFileSizeLimit: true,
                        outputTemplate: OutputTemplate))
                .CreateLogger();
        }

        private static readonly object LockObject = new object();

        public static ILoggingFactory Instance
        {
            get
            {
                // The lock stops two threads from both running the constructor and configuring
                // Log.Logger twice.
                lock (LockObject)
                {
                    return _instance ?? (_instance = new LoggingFactory());
                }
            }
        }

        public ILoggingAdapter GetLoggingAdapter(Type type)
        {
            return new LoggingAdapter();
        }
    }
}
