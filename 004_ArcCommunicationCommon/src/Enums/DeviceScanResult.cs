namespace Arc.Communication.Common.Enums
{
    /// <summary>
    ///     Describes scan result on device level.
    /// </summary>
    public enum DeviceScanResult
    {
        /// <summary>
        ///     The scanning of devices was successful.
        /// </summary>
        Successful,

        /// <summary>
        ///     The scanning of devices failes. ARC Controller could not scan.
        /// </summary>
        FailedToScan,

        /// <summary>
        ///     No sensor or the active selected ARC device is connected to the ARC Controller.
        /// </summary>
        FailedNotConnected,

        /// <summary>
        ///     The Scanning of devices failed for BLE since there is a connection between two BLE devices.
        /// </summary>
        FailedPeerToPeerConnectionExisting
    }
}
