// Stand-in for the CefSharp browser host, namespace CefSharp (a plain stand-in: no browser runs here).
// Written from ArcAir's call sites only: the members ArcAir calls or implements, nothing else.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp.Enums;

namespace CefSharp
{
    /// <summary>Start and end of the browser process. Nothing is started here.</summary>
    public static class Cef
    {
        /// <summary>Takes the settings and reports success; no browser process is started.</summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            return true;
        }

        /// <summary>Nothing to shut down.</summary>
        public static void Shutdown()
        {
        }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public abstract class CefSettingsBase
    {
        public string Locale { get; set; }

        public bool WindowlessRenderingEnabled { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public string RootCachePath { get; set; }

        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();

        /// <summary>Nothing serves a scheme here.</summary>
        public void RegisterScheme(CefCustomScheme scheme)
        {
        }

        /// <summary>There is no GPU process here, so there is nothing to disable.</summary>
        public void DisableGpuAcceleration()
        {
        }
    }

    /// <summary>Command-line switches for the browser process, by name.</summary>
    public class CommandLineArgDictionary : Dictionary<string, string>
    {
        /// <summary>A switch without a value.</summary>
        public void Add(string key)
        {
            Add(key, string.Empty);
        }
    }

    public enum LogSeverity
    {
        Default = 0,
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }

        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }

        public string DomainName { get; set; }

        public bool IsLocal { get; set; }
    }

    /// <summary>Serves the pages of a scheme; nothing asks for a page here.</summary>
    public interface ISchemeHandlerFactory
    {
    }

    // ---- Bound objects (JavaScript binding) ----

    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }

        void Register(string name, object obj, bool isAsync = false, BindingOptions options = null);
    }

    /// <summary>Keeps the bound objects by name; no page calls them here.</summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>Binds <paramref name="obj"/> under <paramref name="name"/>; a name is bound once.</summary>
        public void Register(string name, object obj, bool isAsync = false, BindingOptions options = null)
        {
            objects.Add(name, obj);
        }
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public class BindingOptions
    {
    }

    /// <summary>A function of the page handed to a bound object; a test passes its own in its place.</summary>
    public interface IJavascriptCallback : IDisposable
    {
        bool IsDisposed { get; }

        bool CanExecute { get; }

        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    // ---- Browser ----

    public interface IWebBrowser : IDisposable
    {
        bool IsDisposed { get; }

        IJavascriptObjectRepository JavascriptObjectRepository { get; }

        IContextMenuHandler MenuHandler { get; set; }

        ILifeSpanHandler LifeSpanHandler { get; set; }

        IDragHandler DragHandler { get; set; }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        string Url { get; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>There are no developer tools here.</summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }

        /// <summary>There are no developer tools here.</summary>
        public static void ShowDevTools(this IBrowser browser)
        {
        }

        /// <summary>There are no developer tools here.</summary>
        public static void CloseDevTools(this IBrowser browser)
        {
        }
    }

    // ---- Context menu ----

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);

        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);

        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        void Clear();
    }

    public interface IRunContextMenuCallback
    {
    }

    /// <summary>A menu command id; ArcAir only compares it as an int (its own ids 26501, 26502).</summary>
    public enum CefMenuCommand
    {
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
    }

    // ---- Life span ----

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);

        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);

        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);

        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    /// <summary>Where a popup would open; ArcAir only passes it on.</summary>
    public enum WindowOpenDisposition
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    // ---- Drag ----

    public interface IDragHandler
    {
        bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask);

        void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IList<DraggableRegion> regions);
    }

    public interface IDragData
    {
    }

    /// <summary>A region of the page (in page pixels) that drags the window, or, if not Draggable, does not.</summary>
    public struct DraggableRegion
    {
        public int Width { get; }

        public int Height { get; }

        public int X { get; }

        public int Y { get; }

        public bool Draggable { get; }
    }
}
