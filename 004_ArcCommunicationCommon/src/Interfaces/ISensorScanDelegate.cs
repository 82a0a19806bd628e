using System.Collections.Generic;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     Notification delegate for the scanning.
    /// </summary>
    public interface ISensorScanDelegate
    {
        /// <summary>
        ///     Scanning of advertisers has started.
        /// </summary>
        void AdvertiserScanStarted();

        /// <summary>
        ///     Scanning of advertisers has stopped.
        /// </summary>
        void AdvertiserScanStopped();

        /// <summary>
        /// Only use this Event to retrieve Devices coming from Bluetooth Mobile Mode. 
        /// These devices can be Bluetooth Sensors or devices with the 'DeviceName' service as every service sends information by using notifications.
        /// <para>
        /// A new device scan result is available.
        /// </para>
        /// </summary>
        /// <param name="scannedSensors">The scanned sensors.</param>
        /// <param name="deviceScanResult">The device scan result.</param>
        void NewDeviceScanResultAvailable(List<SensorScanData> scannedSensors, DeviceScanResult deviceScanResult);

        /// <summary>
        /// Advanced Dongles have been detected
        /// </summary>
        void AdvancedDongle();
    }
}
