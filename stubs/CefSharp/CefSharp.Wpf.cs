// Stand-in for the CefSharp browser host, namespace CefSharp.Wpf (a plain stand-in: no browser runs here).
// ChromiumWebBrowser is a plain WPF control so a window can hold it; it shows nothing and runs no script.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly object scriptsLock = new object();
        private readonly List<string> executedScripts = new List<string>();
        private readonly StandInBrowser browser;

        public ChromiumWebBrowser()
        {
            browser = new StandInBrowser(this);
        }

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

        /// <summary>The scripts given to <see cref="ExecuteScriptAsync"/>, in order. None of them ran.</summary>
        public IReadOnlyList<string> ExecutedScripts
        {
            get
            {
                lock (scriptsLock)
                {
                    return executedScripts.ToArray();
                }
            }
        }

        /// <summary>Records the script and runs nothing (there is no page).</summary>
        public void ExecuteScriptAsync(string script)
        {
            lock (scriptsLock)
            {
                executedScripts.Add(script);
            }
        }

        /// <summary>The browser behind the control; its main frame's URL is <see cref="Address"/>.</summary>
        public IBrowser GetBrowser()
        {
            return browser;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        private sealed class StandInBrowser : IBrowser, IFrame
        {
            private readonly ChromiumWebBrowser owner;

            public StandInBrowser(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            public IFrame MainFrame => this;

            public string Url => owner.Address;
        }
    }
}
