/*
 * Hosts the application shell: a WPF window that embeds a Chromium browser, serves the web UI from
 * a local folder through a custom scheme and exposes native services to its JavaScript. On load it
 * sets up logging, picks a communication channel provider from configuration, then initializes
 * CEF, opens the database, claims a lock file and registers the bound objects, so the facade must
 * exist before the browser part. The window starts at zero size and gets its real size only when
 * Display is called. Closing paths delete the lock file when this instance wrote it, and
 * application exit shuts down communication, the database connection and CEF in that order. The
 * context menu handler clears every native menu item.
 */
using Arc.Common.Enums;
using Arc.Common.Exceptions;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.EventArgs;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Common.StateMachines;
using ArcAir.BusinessLogic;
using ArcAir.BusinessLogic.Reports;
using ArcAir.CefJsObjects;
using ArcAir.Common;
using ArcAir.DatabaseLayer;
using ArcAir.DatabaseLayer.DatabaseAccess;
using ArcAir.FileLayer;
using ArcAir.Logging;
using CefSharp;
using CefSharp.SchemeHandler;
using CefSharp.Wpf;
using ArcAir.BusinessLogic.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace ArcAir
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Fields

        /// <summary>
        /// Provides the lock file paths and database operations; it is created together with
        /// _databaseConnection only after CEF initializes, and both stay null if that fails.
        /// </summary>
        private DatabaseService _databaseService;
        private DatabaseConnection _databaseConnection;
        /// <summary>
        /// Set only by CreateLockFile; the closing and shutdown handlers delete the lock file only
        /// when this is true, so an instance that found a foreign lock and closed does not remove
        /// it.
        /// </summary>
        private bool _isLockInfoFileWritten;
        private bool _useHardwareAcceleration;
        /// <summary>
        /// Stays null until Cef.Initialize succeeds in InitCefPart; the closing handlers, the size
        /// handler and several bound objects call into it.
        /// </summary>
        public CustomChromiumWebBrowser ArcAirViewer;

        private ILoggingAdapter _logger;

        /// <summary>
        /// Chosen in InitializeCommunicationFacade and handed to the sensor, transfer, firmware,
        /// native feature and device objects registered for JavaScript, so it must be set before
        /// InitCefPart runs.
        /// </summary>
        private ICommunicationFacade _communicationFacade;
        private IConfigurationHandler _configurationHandler;

        #endregion // Fields


        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion // Constructors


        #region Event Handling

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A zero-sized window stays effectively hidden during startup; ShowWindow later gives
            // it the default browser size.
            Width = 0;
            Height = 0;
            
            // The logger is created first because every later step, including the error paths of
            // the database setup, writes to it.
            _logger = LoggingFactory.Instance.GetLoggingAdapter(MethodBase.GetCurrentMethod().DeclaringType);
            _logger.Information("Application started at: {DateTime}", DateTime.UtcNow);

            LoggingHelper.Instance.LogSystemInformation();
            
            // Must run before InitCefPart, which passes the facade into the async bound objects;
            // swapping the two calls would hand them null.
            InitializeCommunicationFacade();
            InitCefPart();

            Closing += Window_Closing;
        }

        /// <summary>
        /// Reads the app configuration and builds the facade from a channel provider: the Uwp
        /// setting selects a provider that also takes the configured mobile timeouts, and any other
        /// value selects the USB provider.
        /// </summary>
        private void InitializeCommunicationFacade()
        {
            _configurationHandler = new ConfigurationHandler(LoggingFactory.Instance);
            var configurationAppConfig = _configurationHandler.GetAppConfiguration();

            if (configurationAppConfig.CommunicationConfiguration == CommunicationConfiguration.Uwp)
            {
                _communicationFacade =
                    CommunicationFactory.Instance.GetCommunicationHandler(
                        new UwpSupportedChannelsProvider(configurationAppConfig.MobileCommunicationTimeOuts,
                        LoggingFactory.Instance));
            }
            else
            {
                _communicationFacade =
                    CommunicationFactory.Instance.GetCommunicationHandler(new UsbSupportedChannelsProvider(LoggingFactory.Instance));
            }
        }

        /// <summary>
        /// Marshals ShowWindow onto the window's dispatcher thread, so callers on other threads can
        /// make the window visible; the null-conditional skips the call when there is no
        /// dispatcher.
        /// </summary>
        public void Display()
        {
            Dispatcher?.Invoke(new Action(ShowWindow));
        }

        private void ShowWindow()
        {
            // The exit handler is attached here, so the cleanup in MainWindow_OnExit runs only for
            // a window that has been displayed.
            Application.Current.Exit += MainWindow_OnExit;
            Width = CustomChromiumWebBrowser.DefaultWidth;
            Height = CustomChromiumWebBrowser.DefaultHeight;
            // Resets the browser's width correction to neutral values, no difference and a factor
            // of one, for the default size.
            CustomChromiumWebBrowser.WidthDiff = 0;
            CustomChromiumWebBrowser.WidthCorrectionFactor = 1;
            Focus();
            Activate();
        }

        /// <summary>
        /// Tears down in order: communication first, then the database connection, and CEF last;
        /// any exception is logged and swallowed so exit continues.
        /// </summary>
        private void MainWindow_OnExit(object sender, ExitEventArgs e)
        {
            try
            {
                _communicationFacade?.Exit();

                if (_databaseConnection != null)
                {
                    _logger.Debug("MainWindow_OnExit: Closing Connection", Array.Empty<object>());
                    _databaseConnection.Close();
                    // Cleared so a second exit call does not try to close the connection again.
                    _databaseConnection = null;
                }

                Cef.Shutdown();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MainWindow_OnExit: Exception", Array.Empty<object>());
            }
        }

        /// <summary>
        /// Removes this instance's lock file at once, then asks the page to run the cookie handler
        /// table commit script.
        /// </summary>
        public void Window_Closing(object sender, CancelEventArgs e)
        {
            _logger.Debug("Window_Closing: Go to Close", Array.Empty<object>());

            if (_isLockInfoFileWritten)
            {
                DeleteLockFile();
            }

            // Cancelling on every call means this handler by itself never lets the window close;
            // the window stays open while the page runs the script.
            e.Cancel = true;

            ArcAirViewer.ExecuteScriptAsync(JavascriptFunctionAccessor.GetCookieHandlerTableDataHandlerCommitFunction);

            _logger.Debug("Window_Closing: Executed Script", Array.Empty<object>());
        }

        /// <summary>
        /// called when a database error has occured and no further windows shall be possible
        ///  it deletes the lock file should this instance own it and shuts down the application
        /// </summary>
        public void ShutdownOnDbError(object sender, CancelEventArgs e)
        {
            if (_isLockInfoFileWritten)
            {
                DeleteLockFile();
            }

            // As in Window_Closing the close is cancelled, but the page is asked to run the
            // exit-process script instead of committing data.
            e.Cancel = true;
            ArcAirViewer.ExecuteScriptAsync(JavascriptFunctionAccessor.ExitProcess);

            _logger.Debug("Closing: No valid log loaded, cannot save changed data", Array.Empty<object>());
        }

        protected override void OnClosed(EventArgs e)
        {
            _logger.Debug("OnClosed: called.", Array.Empty<object>());

            try
            {
                // DeleteLockFile checks File.Exists and the flag is never reset, so repeating the
                // deletion here after Window_Closing or ShutdownOnDbError only logs again.
                if (_isLockInfoFileWritten)
                {
                    _logger.Debug("OnClosed: deleting lock file.", Array.Empty<object>());
                    DeleteLockFile();
                }

                _logger.Information("Application closed at: {DateTime}", DateTime.UtcNow);

                base.OnClosed(e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "OnClosed: Exception", Array.Empty<object>());
            }

            // Logged even after an exception, because it sits outside the try block.
            _logger.Debug("OnClosed: ended.", Array.Empty<object>());
        }

        /// <summary>
        /// deletes the current lock file
        /// </summary>
        private void DeleteLockFile()
        {
            // Uses the service's current lock path, not a path passed in by a caller; a missing
            // file skips the delete, but the session-closed message is logged in every case.
            string filename = _databaseService.GetCurrentLockFilePath();
            if (File.Exists(filename))
            {
                _logger.Information("Removing lock file", Array.Empty<object>());
                File.Delete(filename);
            }

            _logger.Information("User/session: " + Environment.MachineName + " closed");
        }

        #endregion // Event Handling

        #region Private Setup

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void InitCefPart()
        {
            var language = CultureInfo.CurrentUICulture;
            // The process id plus a new GUID give each run its own cache directory under the temp
            // folder, so parallel instances do not share a CEF profile.
            string tempProfilePath = Path.Combine(Path.GetTempPath(), $"ArcAir_CefCache_{Process.GetCurrentProcess().Id}_{Guid.NewGuid()}");

            var settings = new CefSharp.Wpf.CefSettings()
            {
                Locale = language.TwoLetterISOLanguageName,
                WindowlessRenderingEnabled = true,
                LogSeverity = LogSeverity.Default,
                RootCachePath = tempProfilePath
            };

            settings.CefCommandLineArgs.Add("disable-plugins-discovery", "1");

            settings.CefCommandLineArgs.Add("disable-popup-blocking");
            settings.CefCommandLineArgs.Add("disable-database");
            settings.CefCommandLineArgs.Add("allow-file-access-from-files");
            settings.CefCommandLineArgs.Add("disable-font-subpixel-positioning", "0"); // dies sollte verhindern dass im markdown editor die buchstaben seltsam aussehen

            string folder = "Web";
            // Maps the custom scheme onto the Web folder beside the binaries, with the factory's
            // default page, so the Address set below is served from local files opened for shared
            // reading.
            settings.RegisterScheme(new CefCustomScheme
            {
                SchemeName = CefSharpSchemeHandlerFactory.SchemeName,
                SchemeHandlerFactory = new FolderSchemeHandlerFactory(
                    rootFolder: folder,
                    defaultPage: CefSharpSchemeHandlerFactory.DefaultPage,
                    resourceFileShare: FileShare.Read
                ), // Folder within the bin directory
                DomainName = "cefsharp",
                IsLocal = true
            });
            // GPU use is turned off for CEF regardless of _useHardwareAcceleration, which affects
            // only the WPF window's render mode.
            settings.DisableGpuAcceleration();

            // If initialization fails, no browser, database, lock file or bound objects are
            // created and ArcAirViewer stays null.
            if (Cef.Initialize(settings))
            {
                CefSharpSettings.ConcurrentTaskExecution = true; // if false messages to JsRedirectHandler are queued.

                ArcAirViewer = new CustomChromiumWebBrowser(this)
                {
                    Address = "cefsharp:///index/index.html"
                };

                ArcAirViewer.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true; // use old API as binding with string, int, list etc is not working otherwise...

                MainGrid.Children.Add(ArcAirViewer);

                // The database has to be open before the language setting and the sensor id map
                // are read, so this order cannot change.
                _databaseConnection = new DatabaseConnection();
                _databaseService = new DatabaseService(_databaseConnection);

                CreateNewDatabaseIfRequired(_databaseService);

                // get ui language from configuration
                string selectedLanguage = _databaseService.GetLanguageConfig();
                // Sets the UI culture only for the current thread; CEF's locale was already taken
                // from the system UI culture above.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(selectedLanguage);

                // Fills the shared lookup table from the sensor id map stored in the database.
                UniqueSensorIdLookupTable.InitializeLookupTable(_databaseConnection.LoadUniqueSensorIdMap());

                // Registered without the async flag, so JavaScript calls these objects
                // synchronously; several of them share the one database connection.
                var boundObjects = new Dictionary<string, object>
                {
                    {
                        "DataAccess", new DataAccess(_databaseConnection)
                    },

                    {
                        "FileSystemController", new FileSystemController()
                    },

                    {
                        "GlobalExceptionHandler", new GlobalExceptionHandler()
                    },

                    {
                        "AppShutdown", new ApplicationShutdown(this, ArcAirViewer)
                    },

                    {
                        "UiReady", new UiReady(this)
                    },

                    {
                        "DatabaseService", _databaseService
                    },

                    {
                        "PdfReportFunctions", new PdfReportFunctions(_databaseConnection)
                    },

                    {
                        // used for opening a mvda file placed in Web/misc/ folder
                        "MvdaFileController", new MvdaFileController()
                    },

                    {
                        "AppConfiguration", new CefAppConfig()
                    }
                };

                // Registered with isAsync true, so their methods return promises in JavaScript;
                // the sensor, transfer, firmware, native feature and device objects also receive
                // the browser and the communication facade.
                var asyncBoundObjects = new Dictionary<string, object>
                {
                    {
                        "SensorScanner", new CefScanner(ArcAirViewer, _communicationFacade)
                    },

                    {
                        "SensorCommunication", new CefSensorCommunication(ArcAirViewer, _communicationFacade)
                    },

                    {
                        "TransferCommunication", new CefTransferCommunication(ArcAirViewer, _communicationFacade)
                    },

                    {
                        "FwUpdateCommunication", new CefFwUpdate(ArcAirViewer, _configurationHandler, _communicationFacade)
                    },

                    {
                        "NativeFeatures", new CefNativeFeatures(ArcAirViewer, _configurationHandler, _communicationFacade)
                    },

                    {
                        "RecordMeasuredVariableFileFunctionsObject", new RecordMeasuredVariablesFileFunctions()
                    },

                    {
                        "ExperimentAccess", new ExperimentAccess(_databaseConnection)
                    },

                    {
                        "DbConnectionService", new CefDbConnection(_databaseConnection, this)
                    },

                    {
                        "CryptoService", new CefCrypto()
                    },

                    {
                        "LoggingService", new CefLogging()
                    },

                    {
                        "DeviceManager", new DeviceManager(ArcAirViewer, _configurationHandler, _communicationFacade)
                    },

                    {
                        "DeviceDataAccess", new DeviceDataAccess(_databaseConnection)
                    }
                };

                // Each dictionary key becomes the name under which the page reaches its object.
                foreach (var kvp in boundObjects)
                {
                    ArcAirViewer.JavascriptObjectRepository.Register(kvp.Key, kvp.Value);
                }

                foreach (KeyValuePair<string, object> kvp in asyncBoundObjects)
                {
                    ArcAirViewer.JavascriptObjectRepository.Register(kvp.Key, kvp.Value, true, new BindingOptions());
                }

                // Moves focus into the browser when its initialization state changes, so keyboard
                // input reaches the page.
                ArcAirViewer.IsBrowserInitializedChanged += WebBrowser_OnIsBrowserInitializedChanged;

                // From here on the browser is resized to the window's actual size.
                this.SizeChanged += OnSizeChanged;
            }
        }

        private void WebBrowser_OnIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ArcAirViewer.Focus();
        }

        /// <summary>
        /// Chooses the lock file to use: if the current lock file's folder exists the database
        /// starts there; otherwise the user is asked to create a new template, Cancel throws
        /// InvalidOperationException, and OK deletes the current database path and falls back to
        /// the common lock file path.
        /// </summary>
        private void CreateNewDatabaseIfRequired(DatabaseService databaseService)
        {
            string lockfile = databaseService.GetCurrentLockFilePath();

            string directoryName = Path.GetDirectoryName(lockfile);

            if (Directory.Exists(directoryName))
            {
                StartDatabase(databaseService, lockfile);
            }
            else
            {
                // Used only for the message: a lock path such as C:\data\x.lock becomes
                // C:\data\x.ArcAir.
                string newFilename = Path.ChangeExtension(lockfile, "ArcAir");

                var log_message = "The template \"" + newFilename + "\" does not exist or is not accessible.";
                _logger.Error(log_message);

                // The logged text stops before this addition; only the message box shows the
                // create prompt.
                log_message += "\n \nA new template shall be created.";

                if (MessageBox.Show(this, log_message, LocalizationResourceAccessor.GetStringResource("accraError"),
                        MessageBoxButton.OKCancel, MessageBoxImage.Error) != MessageBoxResult.OK)
                {
                    throw new InvalidOperationException("No connection to templafile can be established.");
                }
                string defaultFilename = databaseService.GetCommonLockFilePath();
                databaseService.DeleteDatabasePath(lockfile);
                StartDatabase(databaseService, defaultFilename);
            }
        }

        /// <summary>
        /// Opens the database, then checks any existing lock: a lock from another machine, or a
        /// second running process of this executable, shows an error and closes the window without
        /// writing a lock; otherwise the old lock is removed and a new one written.
        /// </summary>
        private void StartDatabase(DatabaseService databaseService, string lockFile)
        {
            databaseService.OpenDb(string.Empty, true);

            if (File.Exists(lockFile))
            {
                // Reads the first line, which CreateLockFile writes as the machine name.
                string info = File.ReadAllLines(lockFile)[0]; // this is never null
                // Processes are matched by the entry assembly's file name without extension; more
                // than one means another instance is running besides this one.
                var twoInstancesOnSameDb =
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(
                        Assembly.GetEntryAssembly()?.Location)).Length > 1;

                // The non-short-circuit | evaluates both operands and either one blocks startup;
                // for example, a matching machine name with two processes running is still
                // blocked.
                if ((info != Environment.MachineName) | twoInstancesOnSameDb)
                {
                    string stringInfo = @"ArcAir is not a single-user system. Current user/session: " + info +
                                        ". \r\n Note that only one instance of ArcAir can access each *.errtas file.";

                    _logger.Information(stringInfo);

                    MessageBox.Show(stringInfo, LocalizationResourceAccessor.GetStringResource("accraError"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                    // Returns before CreateLockFile, so _isLockInfoFileWritten stays false and the
                    // closing handlers leave the other instance's lock in place.
                    return;
                }
                // Removes the lock file at the service's current path before a fresh one is
                // written below.
                DeleteLockFile();
            }

            CreateLockFile(lockFile);
        }

        /// <summary>
        /// Writes the machine name on the first line and the UTC time on the second, overwriting
        /// any file already there, hides the file and sets the flag that lets the closing handlers
        /// remove it.
        /// </summary>
        private void CreateLockFile(string lockfile)
        {
            using (StreamWriter sw = File.CreateText(lockfile))
            {
                sw.WriteLine(Environment.MachineName);
                sw.WriteLine(DateTime.UtcNow);
            }
            File.SetAttributes(lockfile, FileAttributes.Hidden);
            _isLockInfoFileWritten = true;
            _logger.Information("lock file created");
            _logger.Information("User/session: " + Environment.MachineName + " opened");
        }

        private void MainWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            //resets dimensions in case of wrong size without OnSizeChanged
            WindowSizing.WindowInitialized(this);

            // Read here, before its only use below; if the flag is false the window is forced to
            // software rendering.
            _useHardwareAcceleration = HardwareConfigurationHelper.GetHwAccelerationFlag();

            // With acceleration enabled WPF keeps its default rendering and nothing more is
            // changed.
            if (_useHardwareAcceleration)
            {
                return;
            }

            // The window's HwndSource exists only once the source is initialized, which is why the
            // render mode is switched in this handler.
            var hwnd = PresentationSource.FromVisual(this) as HwndSource;
            if (hwnd == null)
            {
                return;
            }

            if (hwnd.CompositionTarget != null)
            {
                hwnd.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            //actual size of window is used instead of e.NewSize, because e has wrong size when starting with
            // argument -c in debug mode, otherwise measuring window will have wrong size
            ArcAirViewer.Width = ActualWidth;
            ArcAirViewer.Height = ActualHeight;
        }

        #endregion // Private Setup
    }

    /// <summary>
    /// Provides the functionality for handling the Javascript based context menu
    /// </summary>
    internal class MenuHandler : IContextMenuHandler
    {
        public MenuHandler() { }

        /// <summary>
        /// Clearing the model removes every native entry before the menu would be shown.
        /// </summary>
        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser,
            IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();
        }

        /// <summary>
        /// Two command ids open or close the developer tools; returning false in every case leaves
        /// the command to CefSharp's default handling.
        /// </summary>
        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IContextMenuParams parameters,
            CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            if ((int)commandId == 26501)
            {
                browser.ShowDevTools();
            }

            if ((int)commandId == 26502)
            {
                browser.CloseDevTools();
            }

            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser,
            IFrame frame)
        {
        }

        /// <summary>
        /// Returning false lets CEF run its default menu, which holds no items after
        /// OnBeforeContextMenu cleared the model.
        /// </summary>
        bool IContextMenuHandler.RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }
}
