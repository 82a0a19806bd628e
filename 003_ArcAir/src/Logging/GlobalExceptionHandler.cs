using System;
using System.Threading.Tasks;
using Arc.Common.Interfaces;

namespace ArcAir.Logging
{
    /// <summary>
    /// Bound to the page as "GlobalExceptionHandler". Created once by MainWindow; from then on every exception
    /// that nothing caught is logged. The members the page calls on it are not known (the page is not in the repo).
    /// </summary>
    public class GlobalExceptionHandler
    {
        private readonly ILoggingAdapter logger;

        public GlobalExceptionHandler()
        {
            logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.Fatal("Unhandled exception: {0}", e.ExceptionObject);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            logger.Error(e.Exception, "Unobserved task exception");
        }
    }
}
