using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Arc.Common.Interfaces;
using ArcAir.Common;
using ArcAir.Logging;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;

namespace ArcAir.BusinessLogic
{
    /// <summary>
    /// This class handles the Resize, Minimize and Close functionalities of the browser window.
    /// </summary>
    public class ApplicationShutdown
    {
        #region Variables and Properties
        private ILoggingAdapter logger;

        #region Private Properties
        /// <summary>
        /// Default min for the height and width for the application
        /// Last dimensions are saved only if the window is resized beyond the default height and width
        /// Save logic is implemented in the Minimum and Restore functions
        /// Both of these functions call the Save method, which saves only if the window dimensions exceed the mentioned limits
        /// </summary>
        private static double MinWidth = 550;
        private static double MinHeight = 400;

        private readonly MainWindow window;
        private readonly CustomChromiumWebBrowser browser;
        public double TempLoginHeight = 0;

        #endregion // Private Properties
        #endregion // Variables and Properties

        
        public ApplicationShutdown(MainWindow window, CustomChromiumWebBrowser browser)
        {
            this.logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());

            this.window = window;
            this.browser = browser;

            // The static event keeps this instance alive until CloseApplication removes it.
            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;
        }

        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            /*
             * Any screen resolution change event must be handled appropriately to adjust the application's position
             * by first restoring its dimensions and then maximizing it. This ensures that the render process is recognized,
             * and the CEF UWP client can properly communicate over the named pipe.
             */
            RestoreApplication();
            // Order matters: restore first, then maximize, so the window re-fits the new display
            // settings.
            MaximumApplication();
        }

        /// <summary>
        /// Method to close the application
        /// Unregisters the drag move, the closing and the display settings handlers before closing
        /// </summary>
        public void CloseApplication()
        {
            // The handlers are removed first so closing is not intercepted by Window_Closing and
            // no drag starts during shutdown.
            UnRegisterDragMove();

            window.Closing -= window.Window_Closing;
            SystemEvents.DisplaySettingsChanged -= DisplaySettingsChanged;

            // Close must run on the UI thread; Invoke blocks the caller until it has finished.
            Application.Current.Dispatcher.Invoke(() => this.window.Close());
        }

        /// <summary>
        /// Method to handle move operations
        /// functionality for each is mapped to UI components in the XAML
        /// </summary>
        public void MoveApplication()
        {
            Application.Current.Dispatcher.Invoke(DragMove);
        }

        /// <summary>
        /// Method to handle dragging beyond the window size
        /// </summary>
        public void DragMoveOnMaximum()
        {
            // Dragging a maximized window first drops it to normal size and pins its top edge to
            // 0.
            if (window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;

                // Pins the restored window's top edge to 0.
                window.Top = 0;
            }
        }

        /// <summary>
        /// Method to handle Maximum operations
        /// functionality for each is mapped to UI components in the XAML
        /// </summary>
        public void MaximumApplication()
        {
            Application.Current.Dispatcher.Invoke(Maximum);
        }

        /// <summary>
        /// Method to handle Maximum, Mean and Restore operations on application userinterface during start up
        /// </summary>
        public void InitializeApplication()
        {
            Application.Current.Dispatcher.Invoke(Initialize);
        }

        /// <summary>
        /// Method to handle Minimum operations
        /// functionality for each is mapped to UI components in the XAML
        /// </summary>
        public void MinimumApplication()
        {
            Application.Current.Dispatcher.Invoke(Minimum);
        }

        /// <summary>
        /// Method to handle restore operations
        /// functionality for each is mapped to UI components in the XAML
        /// </summary>
        public void RestoreApplication()
        {
            Application.Current.Dispatcher.Invoke(Restore);
        }

        public void ResizeApplication(int width, int height)
        {
            // Height and width are set before the browser content is told the new width.
            Application.Current.Dispatcher.Invoke(() =>
            {
                window.Height = height;
                window.Width = width;
                browser.AdjustWidthForResize(width);
            });
        }

        public void ResetLoginWindowHeight()
        {
            this.TempLoginHeight = 0;
        }

        /// <summary>
        /// This method will be called when a CefSharp context menu is shown
        /// </summary>
        public void ResizeLoginWindowOnPopupShown()
        {
            Application.Current.Dispatcher.Invoke(ResizeLoginWindowOnPopUp);
        }

        /// <summary>
        /// This method will be called when the CefSharp context menu is hidden
        /// </summary>
        public void ResizeLoginWindowOnPopupHidden()
        {
            Application.Current.Dispatcher.Invoke(ResizeLoginWindowBack);
        }

        public void RegisterDragMove()
        {
            window.MainBorder.MouseLeftButtonDown += UI_DragMove;
        }

        public void UnRegisterDragMove()
        {
            window.MainBorder.MouseLeftButtonDown -= UI_DragMove;
        }

        /// <summary>
        /// Only absolute http and https addresses are handed to the shell; anything else is logged
        /// and ignored. The result is always false.
        /// </summary>
        public bool OpenBrowser(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            else
            {
                logger.Warning("Link not opened, unsupported address: {0}", url);
            }
            return false;
        }

        public string GetMachineName()
        {
            return Environment.MachineName;
        }

        #region Private functions
        /// <summary>
        /// Alternate method to center window.
        /// Translates scale factors of the screens hosting the application.
        /// works also for mixed DPI multi monitor environments.
        /// doesn't need the application to be initialized (e.g. called from main window constructor)
        /// </summary>
        private void CenterWindowOnScreen()
        {
            var screen = Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);

            double screenWidth;
            double screenHeight;
            double leftPos;
            double topPos;

            PresentationSource mainWindowPs = PresentationSource.FromVisual(Application.Current.MainWindow);
            // M11 converts device pixels to WPF units; without a composition target the scale
            // falls back to 1.0. For example, at 150% scaling M11 is about 0.667, so a 1920-pixel
            // working area becomes 1280 units.
            double dpiScale = mainWindowPs != null && mainWindowPs.CompositionTarget != null ? mainWindowPs.CompositionTarget.TransformFromDevice.M11 : 1.0;
            screenWidth = Math.Floor((screen.WorkingArea.Width * dpiScale));
            screenHeight = Math.Floor((screen.WorkingArea.Height * dpiScale));
            // Centering: (1280 - 800) / 2 + left offset gives 240 for an 800-wide window on a
            // screen starting at 0.
            leftPos = (screenWidth - (window.Width * dpiScale)) / 2 + (screen.WorkingArea.Left * dpiScale);
            topPos = (screenHeight - (window.Height * dpiScale)) / 2 + (screen.WorkingArea.Top * dpiScale);
            window.Left = leftPos;
            window.Top = topPos;
        }

        /// <summary>
        /// Method to save the dimensions of the windows every resize/move
        /// </summary>
        private void SaveDimensions()
        {
            // Save the width and heigth only if they are greater than the allowed minimums.
            if (window.Width > MinWidth && window.Height > MinHeight)
            {
                browser.SaveLastDimensions();
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void DragMove()
        {
            try
            {
                DragMoveOnMaximum();
                window.DragMove();
            }
            catch (Exception ex)
            {
                logger.Warning("Error while DragMove: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void Maximum()
        {
            try
            {
                window.WindowState = WindowState.Maximized;
                CustomChromiumWebBrowser.LastState = window.WindowState;
                browser.Width = window.ActualWidth;
                browser.Height = window.ActualHeight;
            }
            catch (Exception ex)
            {
                logger.Warning("Error while Maximum: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Read the previous saved dimensions to restore the window in the same position as it was closed before
                Dictionary<string, double> lastDimensions = browser.ReadLastDimensions();
                // Short pause before applying the saved state and dimensions.
                System.Threading.Thread.Sleep(100);
                // A saved minimized state is started as normal so the window never opens
                // minimized.
                window.WindowState = CustomChromiumWebBrowser.LastState == WindowState.Minimized ? WindowState.Normal : CustomChromiumWebBrowser.LastState;
                browser.SendDomEvent(CustomChromiumWebBrowser.LastState);
                // Throws if any of the four keys is missing; the catch below then skips the rest,
                // including centering.
                window.Width = lastDimensions["width"];
                window.Height = lastDimensions["height"];
                window.Left = lastDimensions["left"];
                window.Top = lastDimensions["top"];
                browser.Width = window.ActualWidth;
                browser.Height = window.ActualHeight;
                // Centers the window on its screen, replacing the saved left and top.
                CenterWindowOnScreen();
            }
            catch (Exception ex)
            {
                logger.Warning("Error while Initialize: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void Minimum()
        {
            try
            {
                // Dimensions are saved before minimizing, while the window still reports its
                // normal size.
                SaveDimensions();
                window.WindowState = WindowState.Minimized;
                CustomChromiumWebBrowser.LastState = window.WindowState;
            }
            catch (Exception ex)
            {
                logger.Warning("Error while Minimum: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void Restore()
        {
            try
            {
                window.WindowState = WindowState.Normal;
                CustomChromiumWebBrowser.LastState = window.WindowState;
                // If the dimensions go lower than the acceptable limits, make them default.
                // Mimics a softer minimizing feed.
                if (window.Width <= MinWidth && window.Height <= MinHeight)
                {
                    window.Width = CustomChromiumWebBrowser.DefaultWidth;
                    window.Height = CustomChromiumWebBrowser.DefaultHeight;
                }
                // Actual sizes may still reflect the previous layout until WPF completes its next
                // layout pass.
                browser.Width = window.ActualWidth;
                browser.Height = window.ActualHeight;

                // Window.Top is specified out of scope. 
                // Setting the Window.Top to 0 in case it is negative
                window.Top = Math.Max(0, window.Top);

                // Save the state of this window as the restore will restore it to the dimensions as existed previously.
                SaveDimensions();
            }
            catch (Exception ex)
            {
                logger.Warning("Error while Restore: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void ResizeLoginWindowOnPopUp()
        {
            try
            {
                // The original height is kept so ResizeLoginWindowBack can return to it; the popup
                // needs at least 470 units.
                this.TempLoginHeight = window.Height;
                if (window.Height < 470)
                {
                    window.Height = 470;
                }
            }
            catch (Exception ex)
            {
                logger.Warning("Error while ResizeLoginWindowOnPopUp: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void ResizeLoginWindowBack()
        {
            try
            {
                // Zero means nothing was stored, either never set or cleared by
                // ResetLoginWindowHeight; then the height is left alone. Fractions below 1 also
                // truncate to 0.
                if ((int)this.TempLoginHeight != 0)
                {
                    window.Height = this.TempLoginHeight;
                }
            }
            catch (Exception ex)
            {
                logger.Warning("Error while ResizeLoginWindowBack: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void DragMoveOnMouseDown()
        {
            // Unlike DragMove, this path has no try/catch, so failures surface to the mouse event.
            DragMoveOnMaximum();
            window.DragMove();
        }

        /// <summary>
        /// Taking the required actions in the UI
        /// </summary>
        private void UI_DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DragMoveOnMouseDown);
        }
        #endregion // Private functions
    }
}
