/*
 * Receives one sensor reading from a SignalR message, whose JSON names start with an underscore,
 * and converts it into the communication library's SensorScanData. The reading carries how the
 * sensor is reached (communication type, RF address and Modbus address), its measuring point and
 * sensor type, and its measurements. It also carries a status value, raw reference, serial and
 * extension numbers, and a signal strength.
 */
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Measurement = Arc.Communication.Common.Data.Measurement;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class ReceivedSensorData
{
    #region Json Mapped

    [JsonProperty("_commType")]
    public CommunicationType CommunicationType { get; set; }

    [JsonProperty("_rfAddress")]
    public byte[] RfAddress { get; set; }

    [JsonProperty("_modbusAddress")]
    public uint ModbusAddress { get; set; }

    [JsonProperty("_measuringPoint")]
    public string MeasuringPoint { get; set; }

    [JsonProperty("_sensorType")]
    public string SensorType { get; set; }

    [JsonProperty("_measurements")]
    public List<Measurement> Measurements { get; set; }

    [JsonProperty("_pmcStatus")]
    public uint PmcStatus { get; set; }

    [JsonProperty("_rawExtensionNumber")]
    public string RawExtensionNumber { get; set; }

    [JsonProperty("_rawReferenceNumber")]
    public string RawReferenceNumber { get; set; }

    [JsonProperty("_rawSerialNumber")]
    public string RawSerialNumber { get; set; }

    [JsonProperty("_strength")]
    public short Strength { get; set; }

    #endregion

    /// <summary>
    /// The SignalR message gets deserialized into this class. Use this method to map the received data into the sensor scan data type.
    /// </summary>
    public SensorScanData GetSensorScanData()
    {
        // Copies every mapped property one to one. The RF address array and the measurement list
        // are passed by reference, so changes made to them through the result also show in this
        // instance.
        return new SensorScanData
        {
            CommunicationType = CommunicationType,
            RfAddress = RfAddress,
            ModbusAddress = ModbusAddress,
            MeasuringPoint = MeasuringPoint,
            SensorType = SensorType,
            Measurements = Measurements,
            PmcStatus = PmcStatus,
            RawReferenceNumber = RawReferenceNumber,
            RawSerialNumber = RawSerialNumber,
            RawExtensionNumber = RawExtensionNumber,
            Strength = Strength
        };
    }
}
