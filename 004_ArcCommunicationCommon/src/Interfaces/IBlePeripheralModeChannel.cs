using System;
using System.Threading.Tasks;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// Each communication channel could implement certain notifications to return information.
    /// </summary>
    public interface IBlePeripheralModeChannel : ICommunicationChannelNotifications
    {
        /// <summary>
        /// Start the Bluetooth Peripheral Mode scan so the device can be a 
        /// discovered peripheral
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        int StartMobileScan(String deviceName);

        /// <summary>
        /// Reads data from the mobile
        /// </summary>
        /// <returns></returns>
        Task<Tuple<int, byte[]>> ReadFromMobileAsync();

        /// <summary>
        /// Writes data to the mobile
        /// </summary>
        /// <param name="data"></param>
        /// <param name="expectedCallback"></param>
        /// <returns></returns>
        Task<int> WriteToMobileAsync(byte[] data, bool expectedCallback);

        /// <summary>
        /// Stop the Bluetooth Peripheral Mode scan
        /// </summary>
        /// <returns></returns>
        int StopMobileScan();
    }
}
