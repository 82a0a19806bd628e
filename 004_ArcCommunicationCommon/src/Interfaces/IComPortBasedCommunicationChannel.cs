using System.Collections.Generic;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// Each communication channel which is based on COM-Port communication (e.g. Bluetooth, ZigBee)
    /// must implement this interface.
    /// </summary>
    public interface IComPortBasedCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Gets the COM port, which was configured and will be used for communication (the port must be open after calling this method).
        /// </summary>
        /// <returns></returns>
        int GetComPort();

        /// <summary>
        /// Checks if communication channel needs a different com port for communication.
        /// </summary>
        /// <returns></returns>
        bool ShouldChangeComPort();

        /// <summary>
        /// Gets all available com ports.
        /// </summary>
        /// <returns></returns>
        IList<ComPortProperties> GetAvailComPorts();

        /// <summary>
        /// Gets the com ports.
        /// </summary>
        /// <param name="onlyAvailable">Only return available com ports.</param>
        /// <returns></returns>
        IList<ComPortProperties> GetComPorts(bool onlyAvailable);

        /// <summary>
        /// Sets the COM port, which must be used for communication in the sensor scanning process. After calling this method,
        /// the port must still be closed.
        /// </summary>
        /// <param name="newComPort">The new COM port.</param>
        void SetComPort(int newComPort);

        /// <summary>
        /// Reads data recieved from the attached sensor
        /// </summary>
        /// <param name="sensor"></param>
        /// <returns></returns>
        Task<System.Tuple<int, byte[]>> ReadRecordData(SensorScanData sensor);
    }
}
