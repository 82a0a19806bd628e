// Stand-in for the native device library ArcComLibDotNet (not available): the RS-485 communication over a
// COM port, working on the simulated hardware of SimulatedDevice. A firmware file is a text file whose
// first line reads "FW <target> <version>", the target being the sensor's reference number or the
// wireless adapter type (e.g. SDS_011).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ArcComLibDotNet
{
    public abstract class AbstractCommunication
    {
        public delegate void ProgressCallback(uint percentage);

        public enum EArcWiType { SDS_011 }

        private VirtualComPort _port;
        private ComPortSettings _settings;

        public IEnumerable<ComPortProperties> GetComPortList(bool onlyAvailable)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                return SimulatedDevice.Ports.Where(p => !p.Unplugged && !(onlyAvailable && p.Busy))
                    .Select(p => new ComPortProperties
                    {
                        friendlyName = p.FriendlyName,
                        manufacturerName = p.ManufacturerName,
                        productName = p.ProductName,
                        comPortNumber = p.Number
                    }).ToList();
            }
        }

        public int OpenComPort(int comPort, int readTimeout, int writeTimeout, ComPortSettings settings)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                CloseComPort();
                var port = SimulatedDevice.FindPort(comPort);
                if (port == null || port.Busy || port.OpenedBy != null)
                {
                    return (int)Error.ArcApi_ComPortNotAvailable;
                }
                port.OpenedBy = this;
                _port = port;
                _settings = settings;
                return 0;
            }
        }

        public void CloseComPort()
        {
            lock (SimulatedDevice.SyncRoot)
            {
                if (_port != null && _port.OpenedBy == this)
                {
                    _port.OpenedBy = null;
                }
                _port = null;
            }
        }

        /// <summary>
        /// Every sensor that answers on the open port.
        /// </summary>
        public int GetSensorList(List<SensorProperties> sensors)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                if (!IsPortOpen())
                {
                    return (int)Error.ArcApi_ComPortNotOpen;
                }
                sensors.AddRange(_port.Sensors.Where(Answers).OrderBy(s => s.ModbusAddress).Select(s => s.ToProperties()));
                return 0;
            }
        }

        /// <summary>
        /// Fills the sensor's properties if a sensor answers at its Modbus address.
        /// </summary>
        public int GetSensor(ref SensorProperties sensor)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                var error = Find(sensor, out var found);
                if (error == 0)
                {
                    sensor = found.ToProperties();
                }
                return error;
            }
        }

        public int WriteToSensor(SensorProperties sensor, uint regAddr, byte[] content)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                var error = Find(sensor, out var found);
                if (error == 0)
                {
                    found.Write(regAddr, content);
                }
                return error;
            }
        }

        /// <summary>
        /// Sensor register blocks: address 65600 + 2n holds n registers.
        /// </summary>
        public int ReadFromSensor(SensorProperties sensor, uint regAddr, out byte[] content)
        {
            return ReadFromSensor(sensor, regAddr, (int)(regAddr - 65600), out content);
        }

        /// <summary>
        /// Reads length bytes from the registers starting at regAddr.
        /// </summary>
        public int ReadFromSensor(SensorProperties sensor, uint regAddr, int length, out byte[] content)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                content = null;
                var error = Find(sensor, out var found);
                if (error == 0 && !found.Read(regAddr, length, out content))
                {
                    error = (int)Error.ArcApi_IllegalDataAddress;
                }
                return error;
            }
        }

        protected int Find(SensorProperties sensor, out SimulatedSensor found)
        {
            found = null;
            if (!IsPortOpen())
            {
                return (int)Error.ArcApi_ComPortNotOpen;
            }
            found = _port.Sensors.FirstOrDefault(s => s.ModbusAddress == sensor.modbusAddress && Answers(s));
            return found == null ? (int)Error.ArcApi_NoResponse : 0;
        }

        protected bool IsPortOpen()
        {
            return _port != null && _port.OpenedBy == this && !_port.Unplugged && SimulatedDevice.Ports.Contains(_port);
        }

        protected VirtualComPort Port => _port;

        private bool Answers(SimulatedSensor sensor)
        {
            return sensor.BaudRate == _settings.baudRate && sensor.Parity == _settings.parity && sensor.StopBits == _settings.stopBits;
        }

        /// <summary>
        /// Checks that the file exists and names the target; gives the version the file holds.
        /// </summary>
        protected static int ReadFwFile(string path, string target, out string version)
        {
            version = null;
            var header = File.Exists(path) ? File.ReadLines(path).FirstOrDefault()?.Split(' ') : null;
            if (header == null || header.Length != 3 || header[0] != "FW" || header[1] != target)
            {
                return (int)Error.ArcApi_InvalidFwFile;
            }
            version = header[2];
            return 0;
        }

        protected static void ReportProgress(ProgressCallback progressCallback)
        {
            for (uint percentage = 0; percentage <= 100; percentage += 25)
            {
                progressCallback?.Invoke(percentage);
            }
        }
    }

    public class RS485Communication : AbstractCommunication
    {
        public int ConnectToSensor(SensorProperties sensor)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                return Find(sensor, out _);
            }
        }

        public int DisconnectFromSensor(SensorProperties sensor)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                return Find(sensor, out _);
            }
        }

        public int ReadRecordData(SensorProperties sensor, out byte[] data)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                var error = Find(sensor, out var found);
                data = error == 0 ? (byte[])found.RecordData.Clone() : null;
                return error;
            }
        }

        public int ValidateSensorFwFile(SensorProperties sensor, string path, string opLevel, uint opLevelPwd)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                var error = Find(sensor, out var found);
                return error != 0 ? error : ReadFwFile(path, found.ReferenceNumber, out _);
            }
        }

        public int UpdateSensor(SensorProperties sensor, string path, string opLevel, uint opLevelPwd,
            ref string oldVersion, ref string newVersion, ProgressCallback progressCallback)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                string version = null;
                var error = Find(sensor, out var found);
                if (error == 0)
                {
                    error = ReadFwFile(path, found.ReferenceNumber, out version);
                }
                if (error != 0)
                {
                    return error;
                }
                ReportProgress(progressCallback);
                oldVersion = found.FirmwareVersion;
                found.FirmwareVersion = newVersion = version;
                return 0;
            }
        }

        public int ValidateWirelessAdapterFwFile(EArcWiType type, string path)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                return IsPortOpen() ? ReadFwFile(path, type.ToString(), out _) : (int)Error.ArcApi_ComPortNotOpen;
            }
        }

        public int UpdateWirelessAdapter(EArcWiType type, string path, ProgressCallback progressCallback)
        {
            lock (SimulatedDevice.SyncRoot)
            {
                if (!IsPortOpen())
                {
                    return (int)Error.ArcApi_ComPortNotOpen;
                }
                var error = ReadFwFile(path, type.ToString(), out var version);
                if (error == 0)
                {
                    ReportProgress(progressCallback);
                    Port.AdapterFirmwareVersion = version;
                }
                return error;
            }
        }
    }
}
