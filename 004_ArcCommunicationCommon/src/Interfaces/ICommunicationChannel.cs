using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     The most important interface for a communication channel. Every platform must implement this interface to enable a
    ///     communication to ARC devices based on the platform specific communication channels.
    /// </summary>
    public interface ICommunicationChannel : ICommunicationChannelNotifications
    {
        /// <summary>
        /// Disconnects all sensors from the communication channel.
        /// </summary>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> DisconnectAllSensors();

        /// <summary>
        /// Gets the type of the communication the channel instance is using.
        /// </summary>
        /// <returns>Returns the Communication type.</returns>
        CommunicationType GetCommunicationType();

        /// <summary>
        ///     Checks if the communication channel is available.
        /// </summary>
        /// <returns>True if communication is available, false otherwise.</returns>
        bool IsConnected();

        /// <summary>
        /// Determines whether the channel is connected for the given sensor. hence descendant classes should override any of this behavior
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>True if channel is connected, false otherwise.</returns>
        bool IsConnected(SensorScanData sensor);

        /// <summary>
        ///     Full ARC sensor scanning procedure with all necessary steps. Sensors will claim more information in Full Scan
        /// </summary>
        /// <param name="scanMode">Scan mode to execute</param>
        /// <returns>Communication operation result and list of found sensors.</returns>
        Tuple<int, List<SensorScanData>> FullScanSensors(SensorScanMode scanMode);

        /// <summary>
        /// Performs scan wih the settings given by <see cref="SetScanMode"/> or default scan mode.
        /// </summary>
        /// <returns>Communication operation result and list of found sensors.</returns>
        Tuple<int, List<SensorScanData>> ScanSensors();

        /// <summary>
        ///     Closes the communication completly.
        /// </summary>
        void CloseCommunication();

        /// <summary>
        /// Sets the type of the desired scan to perform.
        /// </summary>
        /// <param name="scanMode">Scan mode to set.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        int SetScanMode(SensorScanMode scanMode);

        /// <summary>
        /// Connects to the selected sensor,  this communication channel if possible.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> ConnectToSensor(SensorScanData sensor);

        /// <summary>
        ///     Disconnects the specified sensor from the communication channel.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>Returns 0 if all is well, other code if something went wrong.</returns>
        Task<int> DisconnectFromSensor(SensorScanData sensor);

        /// <summary>
        ///     Reads a register content from a sensor.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="regAddr">The register address.</param>
        /// <param name="length">The length of the data to read from the sensor.</param>
        /// <returns>Communication operation result and register content.</returns>
        Task<Tuple<int, byte[]>> ReadRegister(SensorScanData sensor, uint regAddr, uint length);

        /// <summary>
        ///     Writes content to a sensor register.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="regAddr">The register address.</param>
        /// <param name="regContent">Register content.</param>
        /// <returns>
        ///     Communication operation result: 0 = all is well, different value otherwise.
        /// </returns>
        Task<int> WriteRegister(SensorScanData sensor, uint regAddr, byte[] regContent);

        /// <summary>
        ///     Gets if the communication channel is available depending on the kind of communication channel.
        /// </summary>
        /// <remarks>
        ///      Deprecated: Use IsCommunicationAvailable(out bool available) instead.
        /// </remarks>
        /// <returns>True if communication is available, false otherwise.</returns>
        bool IsCommunicationAvailable();

        /// <summary>
        /// Gets if the communication channel is available depending on the kind of communication channel.
        /// </summary>
        /// <param name="available">Byte indicating if the communication is available</param>
        /// <returns>0 if communication could be performed, other code if something went wrong.</returns>
        int IsCommunicationAvailable(out bool available);

        /// <summary>
        /// Gets the type of the scan mode set by the user for a given communication channel. This value is not used to perfom on scan type. There is the 'FullScanSensors' method that takes the desired scan type as a parameter.
        /// </summary>
        /// <returns></returns>
        SensorScanMode GetScanMode();
    }
}
