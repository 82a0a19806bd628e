/*
 * Checks the rules behind scanning without any device. SensorScanFilter drops unusable and
 * duplicate scan results, UniqueSensorIdLookupTable resolves a sensor type from reference and
 * extension numbers, CrcCalculation computes a CRC over a prefix of a buffer, and SensorScanMode
 * lists the valid serial settings. Sensor builds scan results whose RF addresses come from a
 * static counter, so results differ in address even when their ids match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Fw;
using Arc.Communication.Common.Interfaces;
using ArcAir.Logging;
using Xunit;
using static ArcComLibDotNet.ComPortSettings;

namespace ArcAir.Tests
{
    [Collection("Global")]
    public class ScanRulesTests
    {
        /// <summary>
        /// The counter is pre-incremented, so the first address is 1; as a byte it wraps to 0 after
        /// 255.
        /// </summary>
        private static byte nextAddress;

        private static SensorScanData Sensor(CommunicationType type, string reference, string serial, string extension = null)
        {
            return new SensorScanData { CommunicationType = type, RfAddress = new[] { ++nextAddress }, RawReferenceNumber = reference, RawSerialNumber = serial, RawExtensionNumber = extension };
        }

        [Fact]
        public void FilterDropsZeroIdsAndWirelessDuplicatesOfWiredSensors()
        {
            var wired = Sensor(CommunicationType.Wired1, "243", "17");
            // Reference, serial and extension are all zero, so the filter removes this result.
            var zero = Sensor(CommunicationType.Wired2, "0", "0", "0");
            // This one has the same reference and serial as the wired sensor, so the wireless copy
            // is dropped, while bleOther with serial 18 stays.
            var bleTwin = Sensor(CommunicationType.Bluetooth, "243", "17");
            var bleOther = Sensor(CommunicationType.Bluetooth, "243", "18");
            var zigbeeTwin = Sensor(CommunicationType.Zigbee, "243", "17");
            var scanned = new List<SensorScanData> { wired, zero, bleTwin, bleOther, zigbeeTwin };

            var result = SensorScanFilter.GetInstance(LoggingFactory.Instance).Filter(new List<ICommunicationChannel>(), scanned);

            // Kept results stay in input order, and the Zigbee twin is dropped just like the
            // Bluetooth one.
            Assert.Equal(new[] { wired, bleOther }, result);
        }

        [Fact]
        public void LookupTableMatchesReferenceAndExtensionOrWildcard()
        {
            // The table is static; this call replaces its content for the lookups below.
            UniqueSensorIdLookupTable.InitializeLookupTable(new List<UniqueSensorIdMap>
            {
                new UniqueSensorIdMap { SensorRef = "100", ExtensionNr = "2", SensorType = "B" },
                new UniqueSensorIdMap { SensorRef = "200", ExtensionNr = null, SensorType = "W" },
            });

            Assert.Equal("B", UniqueSensorIdLookupTable.GetSensorType("100", "2"));
            // Reference 100 has no entry for extension 3 and no wildcard, so the result is empty
            // rather than null.
            Assert.Equal(string.Empty, UniqueSensorIdLookupTable.GetSensorType("100", "3"));
            // A null ExtensionNr matches any extension.
            Assert.Equal("W", UniqueSensorIdLookupTable.GetSensorType("200", "9"));
            Assert.Equal(string.Empty, UniqueSensorIdLookupTable.GetSensorType("300", "2"));
        }

        [Fact]
        public void CrcIsTheUnreflectedCrc32OfTheGivenLength()
        {
            var data = Encoding.ASCII.GetBytes("123456789xyz");

            // Only the first nine bytes count; the trailing xyz is ignored.
            Assert.Equal(0x0376E6E7u, new CrcCalculation().Crc32Ethernet(data, 9));
            // With length 0 no byte is processed, and the result is 0xFFFFFFFF.
            Assert.Equal(0xFFFFFFFFu, new CrcCalculation().Crc32Ethernet(data, 0));
        }

        [Fact]
        public void ScanModesKeepOnlyValidManualCombinations()
        {
            var manual = SensorScanMode.GetAllValidScanModes(false);
            var automatic = SensorScanMode.GetAllValidScanModes(true);

            Assert.All(manual, m => Assert.True(m.StopBits == EStopBit.One || m.Parity == EParity.None));
            // Manual modes keep four parity and stop-bit combinations per baud rate; automatic
            // mode lists six.
            Assert.Equal(SensorScanMode.GetAllBaudRates().Count() * 4, manual.Count);
            Assert.Equal(SensorScanMode.GetAllBaudRates().Count() * 6, automatic.Count);
            Assert.Contains(SensorScanMode.GetDefaultManualScanMode(), manual);
            // IsValid rejects even parity with two stop bits.
            Assert.False(new SensorScanMode { Parity = EParity.Even, StopBits = EStopBit.Two }.IsValid());
        }
    }
}
