using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Arc.Common.Interfaces;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;

namespace Arc.Communication.Common
{
    /// <summary>
    /// Singleton filter that removes all-zero placeholder sensors and Bluetooth or ZigBee sensors
    /// that were also found over a wired channel. The first GetInstance call fixes the logger for
    /// every later caller.
    /// </summary>
    public class SensorScanFilter
    {
        /// <summary>
        /// Static and assigned in the constructor, so every instance shares the logger of the most
        /// recently built one.
        /// </summary>
        private static ILoggingAdapter _logger;
        private static SensorScanFilter _singleton;

        /// <summary>
        /// Protected so that callers go through GetInstance; subclasses can still construct, and
        /// each construction replaces the shared logger.
        /// </summary>
        protected SensorScanFilter(ILoggingFactory loggingFactory)
        {
            _logger = loggingFactory.GetLoggingAdapter(MethodBase.GetCurrentMethod().DeclaringType);
        }

        private static readonly object SingletonLock = new object();

        /// <summary>
        ///     Gets an instance of the sensor scan filter.
        /// </summary>
        /// <param name="loggingFactory"></param>
        /// <returns></returns>
        public static SensorScanFilter GetInstance(ILoggingFactory loggingFactory)
        {
            lock (SingletonLock)
            {
                // The factory passed on later calls is ignored once the instance exists.
                return _singleton ?? (_singleton = new SensorScanFilter(loggingFactory));
            }
        }

        /// <summary>
        ///     Filters the duplicates BLE and ZigBee sensors.
        ///     <para>
        ///         Duplicates BLE sensors are stored and can be connected to only via the Bluetooth COM port! Duplicates ZigBee
        ///         sensors are also stored and can be connected to only via the ZigBee COM port.
        ///     </para>
        /// </summary>
        /// <param name="commChannels">The communication channels.</param>
        /// <param name="scannedSensors">The scanned sensors.</param>
        /// <returns>
        ///     The device found by all selected communication channels scanned and filtered devices.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        ///     commChannels
        ///     or
        ///     scannedSensors
        /// </exception>
        public List<SensorScanData> Filter(IList<ICommunicationChannel> commChannels,
            List<SensorScanData> scannedSensors)
        {
            // The stopwatch is only created when scan performance logging is on, so it is null
            // otherwise.
            var performanceStopWatch = _logger.IsDevicesScanPerformanceLoggingEnabled() ? Stopwatch.StartNew() : null; //start a new stopwatch for the new scan.

            if (commChannels == null)
            {
                throw new ArgumentNullException("commChannels"); // NON-NLS
            }

            if (scannedSensors == null)
            {
                throw new ArgumentNullException("scannedSensors"); // NON-NLS
            }

            // An empty input returns a new list rather than the caller's list.
            if (scannedSensors.Count == 0)
            {
                return new List<SensorScanData>();
            }

            //Remove devices with Serial& ReferenceNumber equal to 0
            foreach (var scannedSensor in new List<SensorScanData>(scannedSensors).Where(s =>
                         string.Equals(s.RawExtensionNumber, "0") &&
                         string.Equals(s.RawReferenceNumber, "0") &&
                         string.Equals(s.RawSerialNumber, "0"))) //NON-NLS
            {
                // The query runs over a copy, so removing from scannedSensors here does not break
                // the enumeration. The caller's list is changed in place.
                scannedSensors.Remove(scannedSensor);
            }

            // The wired bucket is the reference set; wireless sensors are only dropped when they
            // match one of these.
            var wiredDevices = new List<SensorScanData>(scannedSensors.Count);
            var bleFilteredDevices = new List<SensorScanData>(scannedSensors.Count);
            var zigBeeFilteredDevices = new List<SensorScanData>(scannedSensors.Count);

            foreach (var device in scannedSensors)
            {
                // Types not listed, such as BluetoothPeripheral, go into no bucket and are never
                // removed as duplicates.
                switch (device.CommunicationType)
                {
                    case CommunicationType.Wired1:
                    case CommunicationType.Wired2:
                    case CommunicationType.Wired3:
                    case CommunicationType.Wired4:
                    case CommunicationType.Wired5:
                    case CommunicationType.Wired6:
                        wiredDevices.Add(device);
                        break;
                    case CommunicationType.Bluetooth:
                        bleFilteredDevices.Add(device);
                        break;
                    case CommunicationType.Zigbee:
                        zigBeeFilteredDevices.Add(device);
                        break;
                }
            }

            // BLE sensors with same Reference Number, Extension Number and Serial Number as a wired sensor are duplicates.
            foreach (var bleSensor in bleFilteredDevices.SelectMany(bleDevice => wiredDevices,
                             (bleDevice, wiredDevice) => new { BleDevice = bleDevice, WiredDevice = wiredDevice })
                         .Where(pair =>
                             string.Equals(pair.BleDevice.RawExtensionNumber, pair.WiredDevice.RawExtensionNumber) &&
                             string.Equals(pair.BleDevice.RawReferenceNumber, pair.WiredDevice.RawReferenceNumber) &&
                             string.Equals(pair.BleDevice.RawSerialNumber, pair.WiredDevice.RawSerialNumber))
                         .Select(pair => pair.BleDevice))
            {
                // This pairs every Bluetooth sensor with every wired one, so the cost is Bluetooth
                // count times wired count. A Bluetooth sensor matching two wired entries is
                // removed twice; the second Remove just returns false.
                scannedSensors.Remove(bleSensor);
            }

            // ZigBee sensors with same Reference Number, Extension Number and Serial Number as a wired sensor are duplicates.
            foreach (var zigbeeSensor in zigBeeFilteredDevices.SelectMany(zigbeeDevice => wiredDevices,
                             (zigbeeDevice, wiredDevice) => new { ZigbeeDevice = zigbeeDevice, WiredDevice = wiredDevice })
                         .Where(pair =>
                             string.Equals(pair.ZigbeeDevice.RawExtensionNumber, pair.WiredDevice.RawExtensionNumber) &&
                             string.Equals(pair.ZigbeeDevice.RawReferenceNumber, pair.WiredDevice.RawReferenceNumber) &&
                             string.Equals(pair.ZigbeeDevice.RawSerialNumber, pair.WiredDevice.RawSerialNumber))
                         .Select(pair => pair.ZigbeeDevice))
            {
                scannedSensors.Remove(zigbeeSensor);
            }

            // The setting is read again here; if it was turned on during the run, the stopwatch is
            // null and the elapsed time logs as empty.
            if (!_logger.IsDevicesScanPerformanceLoggingEnabled())
            {
                return scannedSensors;
            }

            if (performanceStopWatch != null)
            {
                performanceStopWatch.Stop();
            }

            _logger.Debug(
                $@"App scan filter finished in {performanceStopWatch?.Elapsed.TotalMilliseconds} milliseconds"); //NON-NLS
            return scannedSensors;
        }
    }
}
