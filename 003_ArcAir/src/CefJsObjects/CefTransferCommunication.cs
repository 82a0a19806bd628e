using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Common.Outputs;
using ArcAir.Logging;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Exposes the transfer to a mobile device (the PC as a BLE peripheral) to page scripts: start and
    /// stop advertising, read the phone's packets and write packets to it, as "[1,20]" byte lists.
    /// Connection state changes of the phone reach the page callback given to StartMobileScan.
    /// </summary>
    internal class CefTransferCommunication : CefObject, IMobileConnectionDelegate
    {
        // #########################################################################
        // Fields

        private readonly Arc.Common.Interfaces.ILoggingAdapter              m_Logger;
        private          IJavascriptCallback                                m_ConnectionStateChangedHandler;
        private readonly object                                             m_HandlerLock   = new object();

        // #########################################################################
        // Constructor

        public CefTransferCommunication(ChromiumWebBrowser browser, ICommunicationFacade communicationFacade)
            : base(browser, communicationFacade)
        {
            m_Logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        // #########################################################################
        // CEF Methods

        public int StartMobileScan(string deviceName, IJavascriptCallback connectionStateChanged)
        {
            m_Logger.Debug("StartMobileScan called with device name: " + deviceName);

            lock (m_HandlerLock)
            {
                m_ConnectionStateChangedHandler = connectionStateChanged;
            }

            return CommunicationFacade.StartMobileScan(deviceName, this);
        }

        public string ReadFromMobile()
        {
            int error = CommunicationFacade.ReadFromMobile(out byte[] data);

            // The data stays null unless the read returns OK.
            var output = new ReadResult
            {
                EncodedRegContent = error == (int)CommunicationError.OK ? EncodeByteArrayAsString(data) : null,
                Error             = error
            };

            return JsonConvert.SerializeObject(output);
        }

        public int WriteToMobile(string encodedData, bool expectedCallback)
        {
            return CommunicationFacade.WriteToMobile(DecodeStringAsByteArray(encodedData), expectedCallback);
        }

        public int StopMobileScan()
        {
            return CommunicationFacade.StopMobileScan();
        }

        // #########################################################################
        // IMobileConnectionDelegate -> MobileConnectionStateChanged

        public void MobileConnectionStateChanged(ConnectionState newState)
        {
            m_Logger.Debug("Mobile Connection State Changed Event raised with state: {NewState}", newState);

            lock (m_HandlerLock)
            {
                // "!Browser.IsDisposed": Prevents exception when trying to execute JS on a disposing/disposed browser
                if (m_ConnectionStateChangedHandler != null && !Browser.IsDisposed)
                {
                    using (var response = m_ConnectionStateChangedHandler.ExecuteAsync((int)newState))
                    {
                        response.Wait();

                        if (!response.Result.Success)
                            m_Logger.Warning("Mobile Connection State Changed Event execution failed : {ErrorMessage}", response.Result.Message);
                    }
                }
            }
        }
    }
}
