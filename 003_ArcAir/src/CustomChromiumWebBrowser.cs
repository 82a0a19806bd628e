using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;

namespace ArcAir
{
    /// <summary>
    /// The browser of the main window: it attaches the context menu, drag and life span handlers, opens the
    /// developer tools behind the password dialog (F12), drags the window by the page's draggable regions,
    /// keeps the window's last size and position, and tells the page the window state.
    /// </summary>
    public class CustomChromiumWebBrowser : ChromiumWebBrowser
    {
        public static double DefaultWidth = 1280;
        public static double DefaultHeight = 800;
        public static double WidthDiff = 0;
        public static double WidthCorrectionFactor = 1;

        private static readonly string DimensionsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ArcAir", "LastDimensions.json");

        private readonly MainWindow window;
        private DraggableRegion[] regions = Array.Empty<DraggableRegion>();

        public CustomChromiumWebBrowser(MainWindow window)
        {
            this.window = window;
            MenuHandler = new MenuHandler();
            DragHandler = new DragHandler(this);
            LifeSpanHandler = new BrowserLifeSpanHandler(this);
        }

        public static WindowState LastState { get; set; } = WindowState.Normal;

        public bool IsDevToolsOpen { get; set; }

        /// <summary>
        /// Called from the browser's thread with the page's regions; a later region overrides an earlier one.
        /// </summary>
        public void RegionsChangedCallback(DraggableRegion[] regions)
        {
            this.regions = regions;
        }

        public void AdjustWidthForResize(int width)
        {
            Width = (width - WidthDiff) * WidthCorrectionFactor;
        }

        public void SaveLastDimensions()
        {
            var dimensions = new Dictionary<string, double>
            {
                { "width", window.Width }, { "height", window.Height }, { "left", window.Left }, { "top", window.Top }, { "state", (double)LastState }
            };
            Directory.CreateDirectory(Path.GetDirectoryName(DimensionsFile));
            File.WriteAllText(DimensionsFile, JsonConvert.SerializeObject(dimensions));
        }

        /// <summary>
        /// The dimensions saved last (empty if none were saved); also sets LastState to the state saved with them.
        /// </summary>
        public Dictionary<string, double> ReadLastDimensions()
        {
            if (!File.Exists(DimensionsFile))
            {
                return new Dictionary<string, double>();
            }

            var dimensions = JsonConvert.DeserializeObject<Dictionary<string, double>>(File.ReadAllText(DimensionsFile));
            if (dimensions.TryGetValue("state", out double state))
            {
                LastState = (WindowState)(int)state;
            }

            return dimensions;
        }

        /// <summary>
        /// Raises the DOM event "windowStateChanged" in the page, its detail the state's name.
        /// </summary>
        public void SendDomEvent(WindowState state)
        {
            ExecuteScriptAsync("window.dispatchEvent(new CustomEvent('windowStateChanged', { detail: '" + state + "' }));");
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.F12 && !IsDevToolsOpen)
            {
                e.Handled = true;
                if (new DevToolsPasswordDialog { Owner = window }.ShowDialog() == true)
                {
                    this.ShowDevTools();
                    IsDevToolsOpen = true;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            Point point = e.GetPosition(this);
            bool draggable = false;
            foreach (DraggableRegion region in regions)
            {
                if (point.X >= region.X && point.X < region.X + region.Width && point.Y >= region.Y && point.Y < region.Y + region.Height)
                {
                    draggable = region.Draggable;
                }
            }

            if (draggable)
            {
                window.DragMove();
            }
        }
    }
}
