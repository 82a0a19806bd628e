// Stand-in for the native device library ArcComLibDotNet (not available): the data types it hands to
// and from the program.
using System.Collections.Generic;

namespace ArcComLibDotNet
{
    public class ComPortProperties
    {
        public string friendlyName;
        public string manufacturerName;
        public string productName;
        public uint comPortNumber;
    }

    public class Measurement
    {
        public uint byteOffset;
        public uint measType;
        public uint quantity;
        public uint unit;
        public float value;
        public uint errorAct;
        public uint warningAct;
    }

    public class SensorProperties
    {
        public byte[] rfAddress;
        public uint modbusAddress;
        public string rawReferenceNumber;
        public string rawSerialNumber;
        public string measuringPoint;
        public uint pmcStatus;
        public string sensorType;
        public List<Measurement> measurements = new List<Measurement>();
        public List<uint> warningAct = new List<uint>();
        public List<uint> errorAct = new List<uint>();
    }

    /// <summary>
    /// Result codes of the library; 0 is success. The numbers other than 0 are the stand-in's own.
    /// </summary>
    public enum Error
    {
        ArcApi_Success = 0,
        ArcApi_ComPortNotAvailable = 201,
        ArcApi_ComPortNotOpen = 202,
        ArcApi_NoResponse = 203,
        ArcApi_IllegalDataAddress = 204,
        ArcApi_InvalidRegistersCount = 205,
        ArcApi_FunctionNotSupported = 206,
        ArcApi_InvalidFwFile = 207,
        Error_UnknownSensorDevice = 208
    }
}
