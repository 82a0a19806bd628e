using System.Collections.Generic;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// The interface communication channel for Bluetooth
    /// </summary>
    public interface IBluetoothCommunicationChannel
    {
        /// <summary>
        ///  Gets the features supported by the Bluetooth dongle
        /// </summary>
        /// <param name="features">List of features supported by the Bluetooth dongle</param>
        /// <returns></returns>
        int GetSupportedBluetoothFeatures(out List<BluetoothFeature> features);
    }
}
