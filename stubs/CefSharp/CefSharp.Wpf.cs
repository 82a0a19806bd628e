// Stand-in for the CefSharp browser host, namespace CefSharp.Wpf (a plain stand-in: no browser runs here).
// ChromiumWebBrowser is a plain WPF control so a window can hold it; it shows nothing and runs no script.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        /// <summary>The page address; nothing is loaded.</summary>
        public string Address { get; set; }

        public bool IsDisposed { get; private set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new CefSharp.JavascriptObjectRepository();

        public IContextMenuHandler MenuHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IDragHandler DragHandler { get; set; }

        /// <summary>No browser is ever created here, so this is never raised.</summary>
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged
        {
            add { }
            remove { }
        }

        /// <summary>Runs nothing (there is no page).</summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
