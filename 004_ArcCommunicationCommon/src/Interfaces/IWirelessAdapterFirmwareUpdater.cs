using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// The wireless adapter firmware updater interface provides methods to update the wireless adapter firmware (RS 485 and RS 232).
    /// </summary>
    public interface IWirelessAdapterFirmwareUpdater
    {
        /// <summary>
        /// Validates the wireless adapter firmware file.
        /// </summary>
        /// <param name="scanMode">The scan mode.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        int ValidateWirelessAdapterFwFile(SensorScanMode scanMode, SensorScanData sensor, string path);

        /// <summary>
        /// Updates the wireless adapter firmware.
        /// </summary>
        /// <param name="scanMode">The scan mode.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns></returns>
        int UpdateWirelessAdapterFw(SensorScanMode scanMode, SensorScanData sensor, string path, ProgressCallback progressCallback);
    }
}
