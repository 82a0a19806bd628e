using Arc.Communication.Common.Interfaces;
using ArcAir.Common;
using CefSharp.Wpf;

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Bound to the page as "DeviceManager", on the browser, the application configuration and the
    /// communication facade. Nothing in the repo calls a member of it beyond this constructor; its members
    /// belong to the page, which is not in the repo.
    /// </summary>
    public class DeviceManager : CefObjectWithAppSettings
    {
        public DeviceManager(ChromiumWebBrowser browser, IConfigurationHandler configurationHandler,
            ICommunicationFacade communicationFacade) : base(browser, configurationHandler, communicationFacade)
        {
        }
    }
}
