using Arc.Communication.Common.Data;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     This interface represents the RS485 communication channel wireless adapter - pivot connection
    /// </summary>
    public interface IRs485CommChannel
    {
        /// <summary>
        /// Determines whether [has arc wi pivot connected] [the specified sensor].
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <returns>
        /// 	<c>true</c> if [has arc wi pivot connected] [the specified sensor]; otherwise, <c>false</c>.
        /// </returns>
        bool HasArcWiPivotConnected(SensorScanData sensor);
    }
}
