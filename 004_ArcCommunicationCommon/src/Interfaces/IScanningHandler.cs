namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     The interface represents a scanning handler object, which scans for a speicific communication type (e.g. Bluetooth,
    ///     ZigBee, serial 1st wire).
    /// </summary>
    public interface IScanningHandler
    {
        /// <summary>
        ///     Starts scanning.
        /// </summary>
        void StartScanning();

        /// <summary>
        ///     Stops scanning.
        /// </summary>
        void StopScanning();

        /// <summary>
        /// Forces the scanning handler to update the communication channels and the different connection states for each channel
        /// </summary>
        void UpdateChannelsConnectionState();
    }
}
