/*
 * Drives the facade's Bluetooth jobs, built from UwpSupportedChannelsProvider, against the
 * simulated radio, which the constructor fills with two BLE sensors beside the simulated wired
 * device: one sends the extended frame, one the BLE 4.0 register frames. Each test gets a freshly
 * reset simulation and a facade of its own, which is swapped into CommunicationFactory's private
 * static field and swapped back by Dispose. Scan starts the advertiser scan and polls the events
 * until the latest result has the expected count, and ScanAndConnect builds on it.
 * BleScanDataTests feeds UwpSensorScanData packages by hand and checks when a sensor counts as
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Uwp.Ble;
using ArcAir.BusinessLogic;
using ArcAir.Common;
using ArcAir.Logging;
using ArcComLibDotNet;
using Constants = Arc.Communication.Uwp.Ble.Constants;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Simulation;
using Xunit;

namespace ArcAir.Tests
{
    /// <summary>
    /// The BLE central jobs of the facade as MainWindow builds it with the Uwp configuration, down to the
    /// simulated Bluetooth radio.
    /// </summary>
    [Collection("Global")]
    public partial class BleSensorTests : IDisposable
    {
        private const ulong ExtendedAddress = 0xC0FFEE000001, LegacyAddress = 0xC0FFEE000002;

        /// <summary>
        /// A run makes its one facade from the configured provider; the tests of the USB configuration share
        /// theirs, so these get a facade of their own and put the shared one back afterwards.
        /// </summary>
        private static readonly FieldInfo SharedFacade = typeof(CommunicationFactory).GetField("communicationFacade", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the facade in place
        /// before the constructor clears it, and Dispose writes it back.
        /// </summary>
        private readonly object previousFacade = SharedFacade.GetValue(null);
        /// <summary>
        /// One receiver serves both the scan results (Last) and the connection states (States);
        /// ScanAndConnect registers it for connection events after scanning.
        /// </summary>
        private readonly SensorEvents events = new SensorEvents();
        private readonly ICommunicationFacade Facade;

        /// <summary>
        /// The simulations are reset and the adapter released before the sensors are added and the
        /// facade is built, so no sensor, link or cached adapter of an earlier test leaks in. The
        /// shared field is cleared so that GetCommunicationHandler builds a facade from this
        /// provider instead of returning the USB tests' one.
        /// </summary>
        public BleSensorTests()
        {
            SimulatedDevice.Reset();
            SimulatedBluetooth.Reset();
            BluetoothInstance.ReleaseAdapter();
            SimulatedBluetooth.Sensors.Add(NewSensor(ExtendedAddress, ExtendedFrame(4711, 815, "Tank 1", 21.5f)));
            SimulatedBluetooth.Sensors.Add(NewSensor(LegacyAddress, LegacyFrames("Tank 2", "Pressure", 1.25f)));
            SharedFacade.SetValue(null, null);
            var timeOuts = new MobileCommunicationTimeOuts { TimeOutMobileConnectionWriteToMobileOperation = 5000, WaitCounterMobileConnectionReadFromMobileOperation = 100, SleepTimeMobileConnectionReadFromMobileOperation = 50 };
            Facade = CommunicationFactory.Instance.GetCommunicationHandler(new UwpSupportedChannelsProvider(timeOuts, LoggingFactory.Instance));
            // Naming the simulated device's default manufacturer and product lets the wired
            // simulated sensor appear beside the BLE ones, so scans count one more than the BLE
            // sensors in reach.
            Facade.SetSupportedComPorts(new List<SupportedComPort> { new SupportedComPort { ManufacturerName = SimulatedDevice.DefaultManufacturer, ProductName = SimulatedDevice.DefaultProduct } });
        }

        /// <summary>
        /// Every BLE link and the wired EASYLINE link are dropped through this test's facade before
        /// the shared field gets its old value back, so teardown never acts on another test's
        /// facade.
        /// </summary>
        public void Dispose()
        {
            Facade.StopAdvertiserScan();
            Facade.DisconnectAllSensors().Wait();
            Facade.DisconnectFromSensor(new SensorScanData { CommunicationType = CommunicationType.Wired1, SensorType = SensorType.EASYLINE }).Wait();
            Facade.UnregisterFromSensorConnectionEvents();
            SharedFacade.SetValue(null, previousFacade);
        }

        /// <summary>A sensor whose link breaks down under a write (the write throws) while Broken is set.</summary>
        private class BreakableSensor : SimulatedBleSensor
        {
            public BreakableSensor(ulong address) : base(address, Guid.Parse(Constants.BleSensorService),
                Guid.Parse(Constants.BleSensorNotifySendCharacteristic), Guid.Parse(Constants.BleSensorNotifyReceiveCharacteristic)) { }

            public bool Broken { get; set; }

            /// <summary>
            /// The throw makes a write fail as if the link broke;
            /// ConnectAndRegisterCallsFailAsTheSensorAnswers expects code 115 for it.
            /// </summary>
            public override byte[] Answer(byte[] request) => Broken ? throw new InvalidOperationException("The link broke down.") : base.Answer(request);
        }

        /// <summary>
        /// Every sensor made here is a BreakableSensor, which is what lets the tests cast
        /// Sensor(address) to set Broken.
        /// </summary>
        private static SimulatedBleSensor NewSensor(ulong address, params byte[][] frames)
        {
            var sensor = new BreakableSensor(address);
            sensor.Advertisements.AddRange(frames);
            return sensor;
        }

        /// <summary>
        /// Single throws unless exactly one simulated sensor has the address, so the reconnect test
        /// replaces the list entry rather than adding a second sensor.
        /// </summary>
        private static SimulatedBleSensor Sensor(ulong address) => SimulatedBluetooth.Sensors.Single(s => s.Address == address);

        /// <summary>
        /// Reads the event's private delegate field by reflection and counts its handlers, giving 0
        /// when none is attached.
        /// </summary>
        private static int ValueChangedHandlers(GattCharacteristic characteristic) =>
            ((Delegate)typeof(GattCharacteristic).GetField("ValueChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(characteristic))?.GetInvocationList().Length ?? 0;

        /// <summary>BLE 5.0 extended frame: reference number, serial number, measuring point and PMC1.</summary>
        private static byte[] ExtendedFrame(ulong reference, uint serial, string measuringPoint, float pmc1)
        {
            // Byte 0 is 0x01. Bytes 1 to 5 take bytes 3 to 7 of ULongToByteArray's eight, bytes 9
            // to 12 hold the serial, and bytes 14 to 29 the measuring point padded to 16. Byte 69
            // is 0x01, bytes 70 to 73 hold PMC1 in BitConverter's byte order reversed, and byte 77
            // holds the unit 7 that the scan test expects.
            var frame = new byte[86];
            frame[0] = 0x01;
            Array.Copy(reference.ULongToByteArray(), 3, frame, 1, 5);
            Array.Copy(serial.UIntToByteArray(), 0, frame, 9, 4);
            Encoding.Latin1.GetBytes(measuringPoint.PadRight(16)).CopyTo(frame, 14);
            frame[69] = 0x01;
            Array.Copy(BitConverter.GetBytes(pmc1).Reverse().ToArray(), 0, frame, 70, 4);
            frame[77] = 7;
            return frame;
        }

        /// <summary>BLE 4.0 frames: one register each (measuring point, PMC1 description, PMC1 and PMC6 data).</summary>
        private static byte[][] LegacyFrames(string measuringPoint, string description, float pmc1)
        {
            byte[] Frame(ushort register, byte[] data) => new byte[] { 0x00 }.Concat(register.UShortToByteArray()).Concat(data).ToArray();
            var value = BitConverter.GetBytes(pmc1).Reverse().ToArray().ExchangeByteArrayPairwise(0, 4);
            // The PMC data is 3, the four value bytes and twelve zero bytes. The same array serves
            // registers 2089 and 2409, so the legacy sensor reports 1.25 twice.
            var pmc = new byte[] { 3 }.Concat(value).Concat(new byte[12]).ToArray();
            return new[] { Frame(1599, ModbusText(measuringPoint, 16)), Frame(2079, ModbusText(description, 16)), Frame(2089, pmc), Frame(2409, pmc) };
        }

        private static byte[] ModbusText(string text, int length)
        {
            var bytes = Encoding.Latin1.GetBytes(text.PadRight(length));
            return Helper.ExchangeByteArrayOneByOne(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Asserts that the scan starts with code 0, then polls until the latest result list holds
        /// count entries. The wired sensor counts too, so 3 means both BLE sensors and the wired
        /// one.
        /// </summary>
        private List<SensorScanData> Scan(int count)
        {
            Assert.Equal(0, Facade.StartAdvertiserScan(SensorScanMode.GetDefaultManualScanMode(), events));
            WiredSensorTests.WaitFor(() => events.Last()?.Count == count);
            return events.Last();
        }

        private async Task<SensorScanData> ScanAndConnect(ulong address)
        {
            var sensor = Scan(3).Single(s => s.RfAddress.SequenceEqual(address.ULongToByteArray()));
            Facade.StopAdvertiserScan();
            Facade.RegisterForSensorConnectionEvents(events);
            Assert.Equal(0, await Facade.ConnectToSensor(sensor));
            return sensor;
        }

        [Fact]
        public void ScanFindsTheBleSensorsInTheirAdvertisingFormatsBesideTheWiredSensor()
        {
            var found = Scan(3);

            Assert.Equal(new[] { "Measuring point 1", "Tank 1", "Tank 2" }, found.Select(s => s.MeasuringPoint).OrderBy(m => m));
            var extended = found.Single(s => s.MeasuringPoint == "Tank 1");
            var legacy = found.Single(s => s.MeasuringPoint == "Tank 2");
            Assert.Equal((CommunicationType.Bluetooth, "4711", "815", -60), (extended.CommunicationType, extended.RawReferenceNumber, extended.RawSerialNumber, (int)extended.Strength));
            Assert.Equal((1u, 21.5f, 7u), (extended.Measurements.Single().Number, extended.Measurements.Single().Value, extended.Measurements.Single().Unit));
            Assert.Equal("Pressure", legacy.SensorType);
            Assert.Equal(new[] { 1.25f, 1.25f }, legacy.Measurements.Select(m => m.Value));
            Assert.Equal(CommunicationType.Wired1, found.Single(s => s.MeasuringPoint == "Measuring point 1").CommunicationType);

            // Out of reach, a sensor no longer advertises and drops out of the next results.
            Sensor(LegacyAddress).OutOfReach = true;
            // The legacy sensor no longer advertises, so the wait is for a result holding only
            // Tank 1 and the wired sensor.
            WiredSensorTests.WaitFor(() => events.Last()?.Count == 2);
            Facade.StopAdvertiserScan();
            Assert.Equal(0, Facade.GetSupportedBluetoothFeatures(out var features));
            Assert.Equal(new[] { BluetoothFeature.Unencrypted, BluetoothFeature.EncryptedArcWi, BluetoothFeature.EncryptedArcWi3G }, features);
        }

        [Fact]
        public async Task ConnectedBleSensorWritesAndReadsBackRegisters()
        {
            var sensor = await ScanAndConnect(ExtendedAddress);

            Assert.Equal(0, await Facade.WriteRegister(sensor, 4096, new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, (await Facade.ReadRegister(sensor, 4096, 2)).Item2);
            // Four bytes fill two registers, two bytes each with the first as the high byte, so 3
            // and 4 give 0x0304 in register 4097.
            Assert.Equal((ushort)0x0304, Sensor(ExtendedAddress).Registers[4097]);
            // A reply that is also an advertising frame (here the measuring point register) updates the scan data.
            Assert.Equal(0, await Facade.WriteRegister(sensor, 1600, ModbusText("Tank 7", 16)));
            Assert.Equal(0, (await Facade.ReadRegister(sensor, 1600, 8)).Item1);
            Assert.Equal("Tank 7", sensor.MeasuringPoint);
            Assert.Equal(0, await Facade.DisconnectFromSensor(sensor));

            Assert.Equal(new[] { ConnectionState.Connected, ConnectionState.Disconnected }, events.States);
            Assert.Equal(108, (await Facade.ReadRegister(sensor, 4096, 2)).Item1);

            // Connected again, it is reached through the new connection's characteristics (here those of a new
            // stand-in at its address), and only they notify the sensor, once.
            var first = Sensor(ExtendedAddress);
            // Index 0 is the extended sensor, added first in the constructor; replacing the entry
            // keeps one sensor at the address for Sensor().
            var again = SimulatedBluetooth.Sensors[0] = NewSensor(ExtendedAddress);
            again.Registers[4096] = 7;
            Assert.Equal(0, await Facade.ConnectToSensor(sensor));
            Assert.Equal(new byte[] { 0, 7 }, (await Facade.ReadRegister(sensor, 4096, 1)).Item2);
            Assert.Equal((0, 1), (ValueChangedHandlers(first.Receive), ValueChangedHandlers(again.Receive)));
        }

        [Fact]
        public async Task ConnectAndRegisterCallsFailAsTheSensorAnswers()
        {
            var sensor = await ScanAndConnect(LegacyAddress);
            Sensor(LegacyAddress).WriteProtected.Add(4096);

            // The write-protected register gives 130, and reading register 5000, which this sensor
            // does not hold, gives 116.
            Assert.Equal(130, await Facade.WriteRegister(sensor, 4096, new byte[2]));
            Assert.Equal(116, (await Facade.ReadRegister(sensor, 5000, 1)).Item1);
            // A write that throws fails and leaves no reply slot behind to take the next write's answer.
            ((BreakableSensor)Sensor(LegacyAddress)).Broken = true;
            Assert.Equal(115, await Facade.WriteRegister(sensor, 4097, new byte[2]));
            ((BreakableSensor)Sensor(LegacyAddress)).Broken = false;
            Assert.Equal(0, await Facade.WriteRegister(sensor, 4097, new byte[2]));
            // The link drops when the sensor goes out of reach; connecting again fails.
            Sensor(LegacyAddress).OutOfReach = true;
            // The Disconnected state comes from the link dropping alone, with no disconnect call.
            Assert.Equal(new[] { ConnectionState.Connected, ConnectionState.Disconnected }, events.States);
            Assert.Equal(108, await Facade.WriteRegister(sensor, 4096, new byte[2]));
            Assert.Equal(106, await Facade.ConnectToSensor(sensor));
            Assert.Equal(106, await Facade.ConnectToSensor(new SensorScanData { CommunicationType = CommunicationType.Bluetooth, RfAddress = 0xBADUL.ULongToByteArray() }));
        }

        [Fact]
        public async Task TheAdapterIsFetchedAgainWhenReinitialized()
        {
            Assert.Equal(0, Facade.IsBluetoothConnectionActive(out var before));
            SimulatedBluetooth.AdapterPresent = false;
            // The adapter is cached, so cached still reads true although the simulated adapter is
            // gone; only ReinitializeAdapter fetches it again and finds it missing.
            Facade.IsBluetoothConnectionActive(out var cached);

            await BluetoothInstance.ReinitializeAdapter(LoggingFactory.Instance);

            Facade.IsBluetoothConnectionActive(out var after);
            Assert.Equal((true, true, false), (before, cached, after));
            Assert.Equal("Measuring point 1", Scan(1).Single().MeasuringPoint);
        }
    }

    /// <summary>
    /// The BLE 5.0 legacy format spreads a sensor over four packages.
    /// </summary>
    public class BleScanDataTests
    {
        /// <summary>
        /// A 20-byte package holds the type byte, then the content, then zeros.
        /// </summary>
        private static byte[] Package(byte type, byte[] content)
        {
            var frame = new byte[20];
            frame[0] = type;
            content.CopyTo(frame, 1);
            return frame;
        }

        [Fact]
        public void ALegacySensorIsCompleteOnceAllFourPackagesCameAndThenWithEachOne()
        {
            var scanData = new UwpSensorScanData(0xC0FFEE000003);
            var mask = new byte[12].Concat(new byte[] { 0, 0, 0, 0x01 }).ToArray();
            // The unit 5 and the value 3.5 come back from this package; the float's bytes are in
            // BitConverter's order reversed.
            var pmc1 = new byte[] { 0, 0, 0, 0, 5 }.Concat(BitConverter.GetBytes(3.5f).Reverse()).ToArray();

            scanData.SetAdvScanData(Package(0x02, mask));
            scanData.SetAdvScanData(Package(0x03, Encoding.Latin1.GetBytes("Tank 3".PadRight(16))));
            scanData.SetAdvScanData(Package(0x04, pmc1));
            // Checked after three packages: with no 0x05 package yet, the sensor is incomplete.
            var withoutValues = scanData.ScanDataComplete();
            scanData.SetAdvScanData(Package(0x05, new byte[0]));

            Assert.Equal((false, true), (withoutValues, scanData.ScanDataComplete()));
            Assert.Equal(("Tank 3", 3.5f, 5u), (scanData.MeasuringPoint, scanData.Measurements.Single().Value, scanData.Measurements.Single().Unit));
            // After a reset, one package alone makes the sensor complete again, since it had all
            // four before.
            scanData.ResetScanDataReception();
            Assert.False(scanData.ScanDataComplete());
            scanData.SetAdvScanData(Package(0x03, Encoding.Latin1.GetBytes("Tank 3".PadRight(16))));
            Assert.True(scanData.ScanDataComplete());

            // BLE 4.0: one register a frame; another measuring point needs all four registers again.
            scanData = new UwpSensorScanData(0xC0FFEE000004);
            // A 20-byte frame holds 0, the register's high and low byte, then the text padded to
            // 17.
            byte[] Register(int register, string text) => new byte[] { 0, (byte)(register >> 8), (byte)register }.Concat(Encoding.Latin1.GetBytes(text.PadRight(17))).ToArray();
            scanData.SetAdvScanData(Register(2079, "Pressure"));
            scanData.SetAdvScanData(Register(1599, "Tank 1"));
            // Tank 2 replaces Tank 1, so the 2079 package that follows does not complete the
            // sensor.
            scanData.SetAdvScanData(Register(1599, "Tank 2"));
            scanData.SetAdvScanData(Register(2079, "Pressure"));
            Assert.False(scanData.ScanDataComplete());
        }
    }
}
