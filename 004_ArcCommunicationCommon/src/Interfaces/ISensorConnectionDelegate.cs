using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// This interface is responsible for the notifications happening when a Sensor Connection attempt has taken place. It notifies if the connect has been successful or not.
    /// </summary>
    public interface ISensorConnectionDelegate
    {
        /// <summary>
        /// State of connection of sensor has been changed. This is called surely when connecting or disconnecting sensors, but also maybe if sensor disconnects accidentally.
        /// Return 0 if all is well, other code if something went wrong.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="connectionState">New connectionState.</param>
        void SensorConnectionStateChanged(SensorScanData sensor, ConnectionState connectionState);
    }
}
