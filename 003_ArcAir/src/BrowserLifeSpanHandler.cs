/*
 * Answers CefSharp life-span callbacks for one CustomChromiumWebBrowser. It leaves closing and
 * popups to CefSharp's default behaviour, and clears the control's IsDevToolsOpen flag when a
 * browser showing a devtools page closes.
 */
using System;
using CefSharp;

namespace ArcAir
{
    internal class BrowserLifeSpanHandler : ILifeSpanHandler
    {
        private readonly CustomChromiumWebBrowser window;

        public BrowserLifeSpanHandler(CustomChromiumWebBrowser window)
        {
            this.window = window;
        }

        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // Returning false lets CefSharp carry on with its normal close.
            return false;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // When the devtools browser is closed, reset the devtools flag
            if (browser.MainFrame.Url.StartsWith("devtools"))
            {
                window.IsDevToolsOpen = false;
            }
        }

        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // A null browser with a false return lets the popup open with CefSharp's default
            // handling instead of cancelling it.
            newBrowser = null;
            return false;
        }
    }
}
