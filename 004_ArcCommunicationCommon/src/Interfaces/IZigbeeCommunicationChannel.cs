using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// The interface Zigbee communication channel.
    /// </summary>
    public interface IZigbeeCommunicationChannel
    {
        /// <summary>
        /// Gets the type of the arcWi generation.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="arcWiGeneration"></param>
        /// <returns></returns>
        int GetArcWiGeneration(SensorScanData sensor, out EArcWiType arcWiGeneration);
    }
}
