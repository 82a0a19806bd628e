namespace Arc.Communication.Uwp.Ble
{
    public partial class UwpBlePeripheralModeChannel
    {
        private const int NO_ERROR = 0;

        /// <summary>
        /// Stops advertising and drops the service, its characteristics and the session; 0 also when not started.
        /// </summary>
        public int StopMobileScan()
        {
            lock (thisLock)
            {
                if (gattServiceProvider != null)
                {
                    // The stop is still reported to the handler, which drops a session.
                    gattServiceProvider.StopAdvertising();
                    gattServiceProvider.AdvertisementStatusChanged -= GattServiceProviderAdvertisementStatusChanged;
                    gattServiceProvider = null;
                }

                if (inputCharacteristic != null)
                {
                    inputCharacteristic.WriteRequested -= GattWriteRequested;
                    inputCharacteristic = null;
                }

                if (outputCharacteristic != null)
                {
                    outputCharacteristic.SubscribedClientsChanged -= GattSubscribedClientsChanged;
                    outputCharacteristic = null;
                }

                gattSession = null;
                return NO_ERROR;
            }
        }

        /// <summary>
        /// Waits for the phone's answer to the last write; 20 (not connected) when none came in time.
        /// </summary>
        private int WaitForDataAsked()
        {
            return waitForDataAskedToBeDisposed.WaitOne(timeOuts.TimeOutMobileConnectionWriteToMobileOperation) ? NO_ERROR : 20;
        }
    }
}
