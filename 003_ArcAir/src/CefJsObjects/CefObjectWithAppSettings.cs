/*
 * Adds the application configuration to the browser-bound base object, fetched once from the
 * configuration handler during construction. A null handler throws ArgumentNullException before
 * anything is read.
 */
using Arc.Communication.Common.Interfaces;
using ArcAir.Common;
using CefSharp.Wpf;
using System;

namespace ArcAir.CefJsObjects
{
    public class CefObjectWithAppSettings : CefObject
    {
        protected readonly IApplicationConfiguration AppConfiguration;

        public CefObjectWithAppSettings(ChromiumWebBrowser browser, IConfigurationHandler configurationHandler,
            ICommunicationFacade communicationFacade) : base(browser, communicationFacade)
        {
            if (configurationHandler == null)
            {
                throw new ArgumentNullException(nameof(configurationHandler));
            }

            AppConfiguration = configurationHandler.GetAppConfiguration();
        }
    }
}
