using System;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// A notification raised by a communication channel; NotificationType tells its kind.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public NotificationType NotificationType { get; set; }
    }

    /// <summary>
    /// A sensor got connected or disconnected.
    /// </summary>
    public class ConnectionStateChangedEventArgs : NotificationEventArgs
    {
        public ConnectionStateChangedEventArgs(SensorScanData sensor, ConnectionState connectionState)
        {
            NotificationType = NotificationType.SensorConnectionStateChanged;
            Sensor = sensor;
            ConnectionState = connectionState;
        }

        public SensorScanData Sensor { get; }

        public ConnectionState ConnectionState { get; }
    }

    /// <summary>
    /// The connection to a mobile device changed.
    /// </summary>
    public class MobileConnectionStateChangedEventArgs : NotificationEventArgs
    {
        public MobileConnectionStateChangedEventArgs(ConnectionState connectionState)
        {
            NotificationType = NotificationType.MobileConnectionStateChanged;
            ConnectionState = connectionState;
        }

        public ConnectionState ConnectionState { get; }
    }
}
