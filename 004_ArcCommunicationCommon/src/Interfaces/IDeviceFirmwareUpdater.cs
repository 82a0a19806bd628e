namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     The Firmware update interface provides methods to update the device firmware(Bluetooth dongle, ZigBee dongle, sensor and others).
    /// </summary>
    public interface IDeviceFirmwareUpdater
    {
        /// <summary>
        /// Validates the firmware file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        int ValidateDeviceFwFile(string path);

        /// <summary>
        /// Updates the firmware file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns></returns>
        int UpdateDeviceFwFromFile(string path, ProgressCallback progressCallback);
    }
}
