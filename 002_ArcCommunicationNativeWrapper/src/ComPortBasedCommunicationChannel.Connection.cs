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
        /// require it. Another sensor that is connected stays so and the connect fails with 108.
        /// </summary>
        private int SetConnectedSensor(SensorScanData sensor, out SensorScanData previousSensor, out bool communicationAvailable)
        {
            lock (ArcComLibLock)
            {
                previousSensor = ConnectedSensor;
                communicationAvailable = CommunicationAvailable;
                if (ConnectedSensor != null && !ConnectedSensor.Equals(sensor))
                {
                    Logger?.Information(Strings.ConnectedSensormeasuringPointPerformedOn, ConnectedSensor.MeasuringPoint, sensor.MeasuringPoint);
                    return 108;
                }
                ConnectedSensor = sensor;
                return 0;
            }
        }

        /// <summary>
        /// On success the watchdog starts and listeners hear Connected; on failure the channel is
        /// left as it was before the connect (connected sensor, port closed if it was) and
        /// listeners hear ConnectFailed.
        /// </summary>
        private int CompleteConnect(SensorScanData sensor, int error, SensorScanData previousSensor, bool communicationAvailable)
        {
            if (error == 0)
            {
                OnSchedulerManagerRun(sensor);
                SchedulerManager.GetScheduler(SchedulerType.CommLibSingleRun).Reschedule(ConnectTimerInterval);
                return error;
            }
            lock (ArcComLibLock)
            {
                ConnectedSensor = previousSensor;
                if (!communicationAvailable && CommunicationAvailable)
                {
                    GetCommunication().CloseComPort();
                    CommunicationAvailable = false;
                }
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
                    ResetOperatorLevel(ConvertSensorScanDataToProperties(sensor));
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
