namespace Arc.Communication.Uwp.Ble
{
    public partial class UwpBlePeripheralModeChannel
    {
        private const int NO_ERROR = 0;

        /// <summary>
        /// Stops advertising and drops the service, its characteristics and the phone's session. Also
        /// 0 when nothing was started, since the facade's Exit always calls it.
        /// </summary>
        public int StopMobileScan()
        {
            lock (thisLock)
            {
                if (gattServiceProvider != null)
                {
                    gattServiceProvider.AdvertisementStatusChanged -= GattServiceProviderAdvertisementStatusChanged;
                    gattServiceProvider.StopAdvertising();
                }

                if (inputCharacteristic != null)
                {
                    inputCharacteristic.WriteRequested -= GattWriteRequested;
                }

                if (outputCharacteristic != null)
                {
                    outputCharacteristic.SubscribedClientsChanged -= GattSubscribedClientsChanged;
                }

                gattServiceProvider = null;
                inputCharacteristic = null;
                outputCharacteristic = null;
                gattSession = null;

                logger.Information("Mobile scan stopped");
                return NO_ERROR;
            }
        }

        /// <summary>
        /// Waits for the phone's next write after a notification; 20 when none came in time, as
        /// ReadFromMobile reports a missing packet.
        /// </summary>
        private int WaitForDataAsked()
        {
            return waitForDataAskedToBeDisposed.WaitOne(timeOuts.TimeOutMobileConnectionWriteToMobileOperation) ? NO_ERROR : 20;
        }
    }
}
