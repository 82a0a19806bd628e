using System.Collections.Generic;
using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// Drives the scanning handlers of the channel provider it is given.
    /// </summary>
    public interface IDevicesScanner
    {
        /// <summary>
        /// Indicates if devices scanner is Scanning
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Indicates if devices scanner is Started (have initialize all scanning handlers)
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// The channel provider used by the DevicesScanner
        /// </summary>
        ISupportedChannelsProvider SupportedChannelsProvider { set; }

        /// <summary>
        /// Set the sync object to be used
        /// </summary>
        object ExternalsSyncObject { set; }

        /// <summary>
        /// Prepares Devices scanner to start scanning
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the Devices scanner from scanning
        /// </summary>
        bool Stop();

        /// <summary>
        /// Force the devices scanner to update channels and connection state
        /// </summary>
        void UpdateChannelsConnectionState();

        /// <summary>
        /// Executes a Full Scan using all the channels passed.
        /// </summary>
        /// <param name="selectedChannels"></param>
        /// <returns></returns>
        System.Tuple<int, List<SensorScanData>> FullScanDevices(IList<ICommunicationChannel> selectedChannels);

        /// <summary>
        /// Registers the notification delegate to receive information from the DevicesScanner mainly for Full Scans. 
        /// </summary>
        /// <param name="sensorScanDelegate"></param>
        void RegisterDelegate(ISensorScanDelegate sensorScanDelegate);
        
        /// <summary>
        /// Suspend and resume are expected to pair; ForceScanning requests an immediate scan.
        /// </summary>
        void SuspendScanning();
        void ResumeScanning();
        void ForceScanning();
    }
}
