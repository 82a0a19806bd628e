using System.Collections.Generic;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// Each solution provides objects with known interfaces. This interface defines the communication (e.g. Bluetooth, ZigBee) and scanning (e.g. Radar, Advertiser) support of the current running platform.
    /// </summary>
    public interface ISupportedChannelsProvider
    {
        /// <summary>
        /// Gets the addresses of the communication channels, which are supported on the currently running platform.
        /// If no communication address is supported on the current platform, an empty list will be returned.
        /// </summary>
        /// <value>The channels.</value>
        List<ICommunicationChannel> Channels { get; }

        /// <summary>
        /// Gets the scanning handlers, which are supported by the current platform.
        /// If the ARC API is e.g. running on the same platform like the ARC application,
        /// all channels can be accessed and inititiated. If the ARC API is running
        /// on the system core module, only scanning handlers for devices, which can be accessed
        /// by the system core module will be initiated.
        /// </summary>
        /// <value>The scanning handlers.</value>
        IList<IScanningHandler> ScanningHandlers { get; }

        /// <summary>
        /// Gets a channel, which matches the requested communication type. If the channel is not supported on the current platform null will be returned.
        /// </summary>
        /// <param name="communicationType">Type of the communication.</param>
        /// <returns></returns>
        ICommunicationChannel GetChannel(CommunicationType communicationType);

        /// <summary>
        /// Gets the channel for the scanning mode BluetoothPeripheral
        /// </summary>
        /// <returns></returns>
        IBlePeripheralModeChannel GetBlePeripheralModeChannel();
    }
}
