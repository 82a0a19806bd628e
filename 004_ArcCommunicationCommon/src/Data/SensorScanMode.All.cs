/*
 * Exposes the library's baud-rate, parity and stop-bit enums as sequences through GetAllValues,
 * with one getter for each enum type.
 */
using System.Collections.Generic;
using static ArcComLibDotNet.ComPortSettings;

namespace Arc.Communication.Common.Data
{
    public partial class SensorScanMode
    {
        public static IEnumerable<EBaudRate> GetAllBaudRates() => GetAllValues<EBaudRate>();

        public static IEnumerable<EParity> GetAllParities() => GetAllValues<EParity>();

        public static IEnumerable<EStopBit> GetAllStopBits() => GetAllValues<EStopBit>();
    }
}
