/*
 * Wraps a ZigbeeCommunication native library object as a COM-port based channel for wireless
 * sensors. Most operations follow the same steps: build an ArcComLibCallConfig from the current
 * scan mode and the required device flags, convert SensorScanData to SensorProperties, and pass a
 * lambda to ArcComLibCall, returning its int error code. Two timestamps track the link:
 * m_lastResponseReceived lets the connection check skip a probe read, and m_lastConnectionRequest
 * limits connection indications to one every two seconds. Firmware validation and update for both
 * the device and the wireless adapter use this same call path without needing a connection.
 */
using System;
using System.Collections.Generic;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Exceptions;
using Arc.Communication.Common.Interfaces;
using ArcComLibDotNet;

namespace Arc.Communication.NativeWrapper
{
    /// <summary>
    /// Class for handling Wireless communication to sensors
    /// </summary>
    public class ZigbeeCommChannel
        : ComPortBasedCommunicationChannel, IDeviceFirmwareUpdater, IWirelessAdapterFirmwareUpdater, IZigbeeCommunicationChannel
    {
        /// <summary>
        /// Minimum gap of 2000 ms between successful connection indications sent by
        /// RefreshConnectionIndication.
        /// </summary>
        private readonly TimeSpan ConnectionIndicationDelay = new TimeSpan(0, 0, 0, 0, 2000);
        private readonly ZigbeeCommunication m_communication;

        /// <summary>
        /// Local time (DateTime.Now) of the last connection indication that returned OK. It starts
        /// at DateTime.MinValue, so the first refresh with a connected sensor sends an indication
        /// at once.
        /// </summary>
        private DateTime m_lastConnectionRequest;
        /// <summary>
        /// UTC time of the last sensor response or successful probe. While it is still
        /// DateTime.MinValue, the elapsed time is huge, so the first connection check always probes
        /// the sensor.
        /// </summary>
        private DateTime m_lastResponseReceived;

        public ZigbeeCommChannel(
            ISchedulerManager schedulerManager,
            ILoggingFactory loggingFactory)
            : this(new ZigbeeCommunication(), schedulerManager, loggingFactory)
        {
        }

        /// <summary>
        /// Lets a caller supply the ZigbeeCommunication instance; the public constructor creates a
        /// new one.
        /// </summary>
        protected ZigbeeCommChannel(
            ZigbeeCommunication communication,
            ISchedulerManager schedulerManager,
            ILoggingFactory loggingFactory)
            : base(schedulerManager)
        {
            Logger = loggingFactory.GetLoggingAdapter(GetType());
            m_communication = communication;
        }

        protected override AbstractCommunication GetCommunication()
        {
            return m_communication;
        }

        public override CommunicationType GetCommunicationType()
        {
            return CommunicationType.ZigBee;
        }

        /// <summary>
        ///  Zigbee sensors always use the default manual scan mode
        /// </summary>
        protected override SensorScanMode FilterScanMode(SensorScanMode scanMode)
        {
            // The requested mode is ignored entirely.
            return SensorScanMode.GetDefaultManualScanMode();
        }

        /// <summary>
        ///  Full scan for Zigbee sensors
        /// </summary>
        public override Tuple<int, List<SensorScanData>> ScanSensors()
        {
            return FullScanSensors(
                GetScanMode(),
                true,
                null);
        }

        protected override bool IsStillConnected(
            SensorScanData sensor)
        {
            // Example: a response 4 ms ago gives elapsed 4, which is at most 10, so the method
            // returns true with no traffic. A response 50 ms ago makes it fall through to the
            // dummy register read.
            var elapsed = (DateTime.UtcNow - m_lastResponseReceived).TotalMilliseconds;

            // Check for 10ms timeout first. If no response has been received within 10ms read the dummy register
            if (SchedulerManager.GetScheduler(SchedulerType.PerPortChannel).CheckCondition(() => elapsed.LessOrEqual(TimeSpan.FromMilliseconds(10).TotalMilliseconds)))
            {
                return true;
            }

            // The dummy register read is a probe. On OK the timestamp is refreshed, so checks over
            // the next 10 ms skip the probe.
            var result = ReadDummyRegister(sensor);
            if (result == (int)ErrorCode.OK)
            {
                m_lastResponseReceived = DateTime.UtcNow;
                return true;
            }

            return false;
        }

        protected override void ResponseReceivedFromSensor(SensorScanData sensor)
        {
            base.ResponseReceivedFromSensor(sensor);

            // The base handling runs first, then the time is stamped so IsStillConnected can avoid
            // a probe read.
            m_lastResponseReceived = DateTime.UtcNow;
        }

        protected override void RefreshConnectionIndication()
        {
            base.RefreshConnectionIndication();

            // The property is copied to a local, so the null check and the later uses see the same
            // sensor.
            var connectedSensor = ConnectedSensor;
            // Example: last indication at 10:00:00.000 and a refresh at 10:00:01.500 is 1.5 s,
            // under 2 s, so it is skipped. At 10:00:02.000 the indication is sent.
            var now = DateTime.Now;
            if (connectedSensor != null && (m_lastConnectionRequest + ConnectionIndicationDelay) <= now)
            {
                var config = ArcComLibCallConfig.ConnectionRequired(GetScanMode(), connectedSensor);
                var sensorProperties = ConvertSensorScanDataToProperties(connectedSensor);

                object output;
                var result = ArcComLibCall(config, () => m_communication.ConnectionIndication(sensorProperties), out output, null);
                if (result == (int)ErrorCode.OK)
                {
                    // The time is only updated on OK, so a failed indication is tried again on the
                    // next refresh.
                    m_lastConnectionRequest = now;
                }
            }
        }

        protected override bool ResetOperatorLevelOnDisconnected()
        {
            return true;
        }

        protected override int ReadArcWiProductionData(SensorProperties sensorProperties, uint dataFieldNr, out byte[] pBuffer)
        {
            // The cast assumes m_communication is a WirelessCommunication and throws
            // InvalidCastException otherwise.
            return ((WirelessCommunication)m_communication).ReadArcWiAdapterProductionData(sensorProperties, dataFieldNr, out pBuffer);
        }

        protected override int ReadWirelessConverterProductionData(uint dataFieldNr, out byte[] pBuffer)
        {
            return ((WirelessCommunication)m_communication).ReadWirelessConverterProductionData(dataFieldNr, out pBuffer);
        }

        public int GetArcWiGeneration(SensorScanData sensor, out EArcWiType arcWiGeneration)
        {
            // No connection is required. NAMUR is the required flag, and MAXLINE and PROTOCOL are
            // passed as the further flag set.
            var config = ArcComLibCallConfig.NoConnection
            (
                GetScanMode(),
                RequiredSensorDeviceConfigFlags.NAMUR,
                RequiredSensorDeviceConfigFlags.MAXLINE | RequiredSensorDeviceConfigFlags.PROTOCOL
            );

            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            // Starts at 0 and is filled by the native call through ref. The later cast to the
            // public EArcWiType relies on the two enums having matching numeric values.
            var pGeneration = (AbstractCommunication.EArcWiType)0;

            object output;
            var result = ArcComLibCall
            (
                config,
                () => m_communication.GetArcWiGeneration(sensorProperties, ref pGeneration),
                out output,
                null
            );

            // The out value is set even when result is an error; it then holds whatever the native
            // call left, 0 if untouched.
            arcWiGeneration = (EArcWiType)pGeneration;
            return result;
        }

        public int ValidateWirelessAdapterFwFile(SensorScanMode scanMode, SensorScanData sensor, string path)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);

            object output;
            return ArcComLibCall
            (
                ArcComLibCallConfig.NoConnection(GetScanMode(), RequiredSensorDeviceConfigFlags.NAMUR),
                () => m_communication.ValidateWirelessAdapterFwFile(sensorProperties, path),
                out output,
                null
            );
        }

        /// <summary>
        /// progressCallback is handed straight to the native update, which reports progress through
        /// it.
        /// </summary>
        public int UpdateWirelessAdapterFw(SensorScanMode scanMode, SensorScanData sensor, string path, ProgressCallback progressCallback)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);

            var config = ArcComLibCallConfig.NoConnection
            (
                GetScanMode(),
                RequiredSensorDeviceConfigFlags.NAMUR
            );

            object output;
            return ArcComLibCall(config, () => m_communication.UpdateWirelessAdapterFwFromFile(sensorProperties, path, progressCallback), out output, null);
        }

        /// <summary>
        /// Validates a device firmware file through the native library without a connection,
        /// requiring only the NAMUR flag.
        /// </summary>
        public int ValidateDeviceFwFile(string path)
        {
            var config = ArcComLibCallConfig.NoConnection(GetScanMode(), RequiredSensorDeviceConfigFlags.NAMUR);

            object output;
            return ArcComLibCall(config, () => m_communication.ValidateDeviceFwFile(path), out output, null);
        }

        /// <summary>
        /// Uses the same config as ValidateDeviceFwFile and returns the native error code from the
        /// update.
        /// </summary>
        public int UpdateDeviceFwFromFile(string path, ProgressCallback progressCallback)
        {
            var config = ArcComLibCallConfig.NoConnection(GetScanMode(), RequiredSensorDeviceConfigFlags.NAMUR);

            object output;
            return ArcComLibCall(config, () => m_communication.UpdateDeviceFwFromFile(path, progressCallback), out output, null);
        }
    }
}
