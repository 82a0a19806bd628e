using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// The sensor firmware updater Interface provides methods to update the Sensor firmware.
    /// </summary>
    public interface ISensorFirmwareUpdater
    {
        /// <summary>
        /// Validates the sensor firmware file.
        /// </summary>
        /// <param name="scanMode">The scan mode.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path to the firmware file.</param>
        /// <param name="opLevel">Desired Operational Level (Default for ArcImpediography Sensor: 1)</param>
        /// <param name="opLevelPwd">The Operational Level password (Default for ArcImpediography Sensor: 0)</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int ValidateSensorFwFile(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel,
            uint opLevelPwd);

        /// <summary>
        /// Updates the sensor firmware.
        /// </summary>
        /// <param name="scanMode">The scan mode.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <param name="opLevel">Desired Operational Level (Default for ArcImpediography Sensor: 1)</param>
        /// <param name="opLevelPwd">The Operational Level password (Default for ArcImpediography Sensor: 0)</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns>The sensor firmware update result.</returns>
        SensorFirmwareUpdateResult UpdateSensorFw(SensorScanMode scanMode, SensorScanData sensor, string path, uint opLevel, uint opLevelPwd,
            ProgressCallback progressCallback);
    }
}
