using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// This is the primary interface to create a subclass for with platform specific implementation.
    /// </summary>
    public interface ICommunicationFacade
    {
        /// <summary>
        /// Starts the scanning of advertisers.
        /// </summary>
        /// <param name="scanMode">New scan mode</param>
        /// <param name="sensorScanDelegate">The sensor scan delegate.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int StartAdvertiserScan(SensorScanMode scanMode, ISensorScanDelegate sensorScanDelegate);

        /// <summary>
        /// Stops the advertiser scan.
        /// </summary>
        void StopAdvertiserScan();

        /// <summary>
        /// Exit all communication channels for the application life time.
        /// </summary>
        void Exit();

        /// <summary>
        /// Gets the available com ports.
        /// </summary>
        /// <param name="comPorts">List of available com ports.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int GetAvailComPorts(out List<AvailComPort> comPorts);

        /// <summary>
        /// Gets the com ports.
        /// </summary>
        /// <param name="comPorts">List of <see cref="AvailComPort">avail com ports</see></param>
        /// <param name="onlyAvailable">if set to <c>true</c> only return available com ports.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int GetComPorts(out List<AvailComPort> comPorts, bool onlyAvailable);

        /// <summary>
        /// Sets the supported com ports. Only sensors on the specified com ports will be scanned in scanning process.
        /// </summary>
        /// <param name="comPorts">The list of <see cref="SupportedComPort">supported com ports</see>.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int SetSupportedComPorts(List<SupportedComPort> comPorts);

        /// <summary>
        /// Registers for sensor connection events. The notifications in the registered instance will be called after an operation of (dis-)connecting sensors.
        /// </summary>
        /// <param name="clientInstance">The client instance which implements <see cref="ISensorConnectionDelegate"/>.</param>
        /// <returns>Returns a value indicating whether this instance has been registered successfully.</returns>
        bool RegisterForSensorConnectionEvents(ISensorConnectionDelegate clientInstance);

        /// <summary>
        /// Unregisters from sensor connection events.
        /// </summary>
        /// <returns>Returns a value indicating whether this instance has been unregistered successfully.</returns>
        bool UnregisterFromSensorConnectionEvents();

        /// <summary>
        /// Connects to a selected sensor.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> ConnectToSensor(SensorScanData sensor);

        /// <summary>
        /// Disconnects from a sensor by it`s serial number.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> DisconnectFromSensor(SensorScanData sensor);

        /// <summary>
        /// Disconnects all sensors.
        /// </summary>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> DisconnectAllSensors();

        /// <summary>
        /// Reads a register of a sensor.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="regAddr">The register address.</param>
        /// <param name="length">The length of the data which should be read from the sensor.</param>
        /// <returns>Communication operation result and register content.</returns>
        Task<Tuple<int, byte[]>> ReadRegister(SensorScanData sensor, uint regAddr, uint length);

        /// <summary>
        /// Writes a register of a sensor.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="regAddress">The reg address.</param>
        /// <param name="regContent">The register content.</param>
        /// <returns>Communication operation result.</returns>
        Task<int> WriteRegister(SensorScanData sensor, uint regAddress, byte[] regContent);

        /// <summary>
        /// Reads record data from a sensor.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>Communication operation result and sensor record data.</returns>
        Task<Tuple<int, byte[]>> ReadRecordData(SensorScanData sensor);

        /// <summary>
        /// Starts the mobile scan.
        /// </summary>
        /// <param name="deviceName">New device name to appear as when the iArc is scanned as a bluetooth device by the mobile app</param>
        /// <param name="clientInstance">the delegate this module that will receive the notifications</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int StartMobileScan(string deviceName, IMobileConnectionDelegate clientInstance);

        /// <summary>
        /// Reads from mobile device.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int ReadFromMobile(out byte[] data);

        /// <summary>
        /// Writes to mobile device.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="callbackExpected">if set to <c>true</c> [callback expected].</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int WriteToMobile(byte[] data, bool callbackExpected);

        /// <summary>
        /// Stops the mobile scan.
        /// </summary>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int StopMobileScan();

        /// <summary>
        /// Validates the sensor firmware file.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path to the firmware file.</param>
        /// <param name="opLevel">Desired Operational Level (Default for ArcImpediography Sensor: 1)</param>
        /// <param name="opLevelPwd">The Operational Level password (Default for ArcImpediography Sensor: 0)</param>
        /// <returns></returns>
        int ValidateSensorFwFile(SensorScanData sensor, string path, uint opLevel, uint opLevelPwd);

        /// <summary>
        /// Updates the sensor firmware.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <param name="opLevel">Desired Operational Level (Default for ArcImpediography Sensor: 1)</param>
        /// <param name="opLevelPwd">The Operational Level password (Default for ArcImpediography Sensor: 0)</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns></returns>
        SensorFirmwareUpdateResult UpdateSensor(SensorScanData sensor, string path, uint opLevel, uint opLevelPwd,
            ProgressCallback progressCallback);

        /// <summary>
        /// Gets all the available Wireless Adapters.
        /// </summary>
        /// <param name="adapters">The adapters.</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int GetWirelessAdapters(out List<SensorScanData> adapters);

        /// <summary>
        /// Validates the wireless adapter firmware file.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        int ValidateWirelessAdapterFwFile(SensorScanData sensor, string path);

        /// <summary>
        /// Updates the wireless adapter firmware.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="path">The path.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns></returns>
        int UpdateWirelessAdapter(SensorScanData sensor, string path, ProgressCallback progressCallback);

        /// <summary>
        /// Determines whether [is bluetooth connection active].
        /// </summary>
        /// <param name="connected">if set to <c>true</c> [connected].</param>
        /// <returns>
        /// 	<c>true</c> if [is bluetooth connection active] [the specified connected]; otherwise, <c>false</c>.
        /// </returns>
        int IsBluetoothConnectionActive(out bool connected);

        /// <summary>
        /// Validates the bluetooth device firmware file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        int ValidateBluetoothDeviceFwFile(string path);

        /// <summary>
        /// Updates the bluetooth dongle.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns></returns>
        int UpdateBluetoothDongle(string path, ProgressCallback progressCallback);

        /// <summary>
        /// Determines whether [is zigbee communication available] [the specified connected].
        /// </summary>
        /// <param name="connected">if set to <c>true</c> [connected].</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int IsZigbeeCommunicationAvailable(out bool connected);

        /// <summary>
        /// Validates the zigbee dongle firmware file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int ValidateZigbeeDongleFwFile(string path);

        /// <summary>
        /// Updates the zigbee dongle.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int UpdateZigbeeDongle(string path, ProgressCallback progressCallback);

        /// <summary>
        /// Gets the supported bluetooth features.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <returns>0 if all is well, other code if something went wrong.</returns>
        int GetSupportedBluetoothFeatures(out List<BluetoothFeature> features);
    }
}
