/*
 * Starts the WPF application. The constructor builds the splash screen and main window. OnStartup
 * then gets a logger and hashes the Bin folder under the base directory, comparing the result with
 * a fixed value. Only if they match does it show the splash, make the window the main window and
 * fade the splash out over one second. A mismatch, or any exception during the check, shows a
 * message box and ends the process with exit code 1 before any window is shown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Arc.Common.Interfaces;
using ArcAir.Common;
using ArcAir.Logging;
using ArcAir.Resources;

namespace ArcAir
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly SplashScreen splash;
        private readonly Window window;
        private ILoggingAdapter logger;

        private const string applicationChecksum = "AA90AAC674EDDEE13F19C0A92BF450E5668CB784781D9179058AE7A57BB96579";

        private App()
        {
            splash = new SplashScreen("Resources/splash.jpg");
            window = new MainWindow();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Set before ValidateApplication, whose catch block logs through this field.
            logger = LoggingFactory.Instance.GetLoggingAdapter(MethodBase.GetCurrentMethod().DeclaringType);

            ValidateApplication();

            splash.Show(false, true);
            Current.MainWindow = window;
            window.Show();

            splash.Close(TimeSpan.FromSeconds(1));
        }

        private void ValidateApplication()
        {
            bool isValidapp = false;
            try
            {
                var applicationFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bin");
                var applicationFolderHash = ChecksumCalculator.CalculateFolderChecksum(applicationFolderPath);

                // The comparison ignores case, so hex digits in either case match; a blank
                // constant makes the check fail.
                if (!string.IsNullOrWhiteSpace(applicationChecksum) && string.Equals(applicationFolderHash, applicationChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    isValidapp = true;
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Error occurred while validating the application");
            }

            if (!isValidapp)
            {
                MessageBox.Show(Strings.Application_Checksum_Failed_Text, Strings.Application_Checksum_Failed_Title);
                Environment.Exit(1);
            }
        }
    }
}
