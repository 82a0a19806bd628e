using System;
using Arc.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.NativeWrapper
{
    public abstract partial class ComPortBasedCommunicationChannel
    {
        /// <summary>
        /// The sensor becomes the connected one before its first register read, since those reads
        /// require it.
        /// </summary>
        private void SetConnectedSensor(SensorScanData sensor)
        {
            lock (ArcComLibLock)
            {
                ConnectedSensor = sensor;
            }
        }

        /// <summary>
        /// On success the watchdog starts and listeners hear Connected; on failure the sensor is
        /// no longer the connected one and listeners hear ConnectFailed.
        /// </summary>
        private int CompleteConnect(SensorScanData sensor, int error)
        {
            if (error == 0)
            {
                OnSchedulerManagerRun(sensor);
                SchedulerManager.GetScheduler(SchedulerType.CommLibSingleRun).Reschedule(ConnectTimerInterval);
                return error;
            }
            lock (ArcComLibLock)
            {
                ConnectedSensor = null;
            }
            NotifySensorConnectionStateChanged(sensor, ConnectionState.ConnectFailed);
            return error;
        }

        /// <summary>
        /// Ends the connection even when the sensor no longer answered the disconnect, so a lost
        /// sensor does not keep the channel busy.
        /// </summary>
        private void CompleteDisconnect(SensorScanData sensor)
        {
            lock (ArcComLibLock)
            {
                if (ConnectedSensor == null || !ConnectedSensor.Equals(sensor))
                {
                    return;
                }
                if (ResetOperatorLevelOnDisconnected() && CommunicationAvailable)
                {
                    WriteRegister(ConvertSensorScanDataToProperties(sensor));
                }
                ConnectedSensor = null;
            }
            SchedulerManager.Stop(SchedulerType.CommLibSingleRun);
            NotifySensorConnectionStateChanged(sensor, ConnectionState.Disconnected);
        }

        /// <summary>
        /// Reads the reference and serial number from the connected sensor.
        /// </summary>
        protected Tuple<int, ProductionData> GetProductionData(SensorScanData sensor)
        {
            var sensorProperties = ConvertSensorScanDataToProperties(sensor);
            ArcComLibFunc arcComLibFunc = delegate(out bool leaveComPortOpen, out object result)
            {
                leaveComPortOpen = true;
                result = null;
                return GetCommunication().GetSensor(ref sensorProperties);
            };
            var error = ArcComLibCall(ArcComLibCallConfig.ConnectionRequired(_scanMode, sensor), arcComLibFunc, out _);
            var productionData = error != 0 ? null : new ProductionData
            {
                RawReferenceNumber = sensorProperties.rawReferenceNumber,
                RawSerialNumber = sensorProperties.rawSerialNumber
            };
            return new Tuple<int, ProductionData>(error, productionData);
        }
    }
}
