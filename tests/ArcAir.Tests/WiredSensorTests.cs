/*
 * Runs the wired-sensor features of the shared facade against SimulatedDevice: scanning
 * whitelisted COM ports, listing ports, connecting, reading and writing registers, updating the
 * firmware of sensors and wireless adapters, and refusing the Bluetooth and Zigbee calls. Facade
 * asks CommunicationFactory on each access and gets its cached handler, so the facade and the
 * simulated device persist across tests. The constructor resets the device and the port whitelist.
 * Dispose stops scans, disconnects and unregisters the events so the next test starts with a
 * closed port. Tests poll with WaitFor until the scanner callbacks gathered by SensorEvents show
 * the expected state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using ArcAir.BusinessLogic;
using ArcAir.Logging;
using ArcComLibDotNet;
using Xunit;
using static ArcComLibDotNet.ComPortSettings;

namespace ArcAir.Tests
{
    /// <summary>
    /// The wired-sensor jobs of the facade as MainWindow builds it, down to the simulated device.
    /// </summary>
    [Collection("Global")]
    public class WiredSensorTests : IDisposable
    {
        private readonly SensorEvents events = new SensorEvents();
        /// <summary>
        /// Holds the firmware files that FwFile writes; the folder is created in the constructor
        /// and deleted with its content in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ArcAirWired" + Guid.NewGuid().ToString("N"));

        public WiredSensorTests()
        {
            SimulatedDevice.Reset();
            // Only ports whose manufacturer and product match this list are scanned; the default
            // simulated port matches.
            Facade.SetSupportedComPorts(Whitelist(SimulatedDevice.DefaultManufacturer));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Facade.StopAdvertiserScan();
            Facade.DisconnectAllSensors().Wait();
            // A disconnect releases the idle channel, so the next test finds the port closed.
            Facade.DisconnectFromSensor(new SensorScanData { CommunicationType = CommunicationType.Wired1, SensorType = SensorType.EASYLINE }).Wait();
            // Unregistering lets the next test's RegisterForSensorConnectionEvents succeed,
            // because a second registration returns false.
            Facade.UnregisterFromSensorConnectionEvents();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each access returns the factory's cached facade, so state set through it carries into
        /// later tests.
        /// </summary>
        private static ICommunicationFacade Facade =>
            CommunicationFactory.Instance.GetCommunicationHandler(new UsbSupportedChannelsProvider(LoggingFactory.Instance));

        private static SimulatedSensor DefaultSensor => SimulatedDevice.Ports[0].Sensors[0];

        private static List<SupportedComPort> Whitelist(string manufacturer) =>
            new List<SupportedComPort> { new SupportedComPort { ManufacturerName = manufacturer, ProductName = SimulatedDevice.DefaultProduct } };

        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to five seconds; the final check fails the test on a
            // time-out instead of waiting longer.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        private List<SensorScanData> Scan(SensorScanMode mode)
        {
            Assert.Equal(0, Facade.StartAdvertiserScan(mode, events));
            // Results can be empty lists, as with a port off the whitelist, so the wait is for the
            // latest non-empty one.
            WaitFor(() => events.LastFound() != null);
            return events.LastFound();
        }

        /// <summary>
        /// The page scans before it works with a sensor; this also sets the channels' scan mode.
        /// </summary>
        private SensorScanData ScanAndStop()
        {
            var sensor = Scan(SensorScanMode.GetDefaultManualScanMode()).First();
            Facade.StopAdvertiserScan();
            return sensor;
        }

        private async Task<SensorScanData> ScanAndConnect()
        {
            var sensor = ScanAndStop();
            // The events are registered before connecting so that the Connected state reaches
            // events.States.
            Facade.RegisterForSensorConnectionEvents(events);
            Assert.Equal(0, await Facade.ConnectToSensor(sensor));
            return sensor;
        }

        private string FwFile(string content)
        {
            // A new Guid name for each file keeps several files of one test apart.
            var path = Path.Combine(folder, Guid.NewGuid() + ".fw");
            File.WriteAllText(path, content);
            return path;
        }

        private static byte[] ModbusText(string text)
        {
            // The text is padded with spaces to the register length; the same conversion is
            // applied to what the test writes and to what it expects back from ReadRegister.
            var bytes = Encoding.Latin1.GetBytes(text.PadRight(SimulatedSensor.MeasuringPointLength));
            return Helper.ExchangeByteArrayOneByOne(bytes, 0, bytes.Length);
        }

        [Fact]
        public void ScanReportsTheSensorsOfWhitelistedPortsUntilStopped()
        {
            var sensor = Scan(SensorScanMode.GetDefaultManualScanMode()).Single();

            Assert.True(events.Started > 0);
            // This is the simulated default sensor: first port, Modbus address 1, reference 10001.
            Assert.Equal((CommunicationType.Wired1, 1u, SensorType.EASYLINE, "Measuring point 1", "10001"),
                (sensor.CommunicationType, sensor.ModbusAddress, sensor.SensorType, sensor.MeasuringPoint, sensor.RawReferenceNumber));
            Assert.Equal(21.5f, sensor.Measurements.Single().Value);
            Assert.Equal(0, events.Dongles);
            // A second start while a scan runs is refused; after a stop, a new start is accepted
            // and left for Dispose to stop.
            Assert.Equal((int)CommunicationExitStatus.eDPAPIComLayer_alreadyRunning, Facade.StartAdvertiserScan(SensorScanMode.GetDefaultManualScanMode(), events));
            Facade.StopAdvertiserScan();
            Assert.Equal(0, Facade.StartAdvertiserScan(SensorScanMode.GetDefaultManualScanMode(), events));
        }

        [Fact]
        public void AutomaticScanSearchesTheSerialSettingsOfTheSensor()
        {
            // The sensor is moved off the default serial settings, so only a search of the
            // settings can find it.
            DefaultSensor.BaudRate = EBaudRate.BR38400;

            var found = Scan(new SensorScanMode { Automatic = true, BaudRate = EBaudRate.BR38400, StopBits = EStopBit.One });

            Assert.Equal(1u, found.Single().ModbusAddress);
        }

        [Fact]
        public void ScanSkipsPortsOffTheWhitelistAndStopsWhenThePortIsPulled()
        {
            Facade.SetSupportedComPorts(Whitelist("Other maker"));
            Assert.Equal(0, Facade.StartAdvertiserScan(SensorScanMode.GetDefaultManualScanMode(), events));
            WaitFor(() => events.First() != null);
            // The only port is off the whitelist, so the first result is an empty list rather than
            // none.
            Assert.Empty(events.First());
            Facade.StopAdvertiserScan();

            Facade.SetSupportedComPorts(Whitelist(SimulatedDevice.DefaultManufacturer));
            Scan(SensorScanMode.GetDefaultManualScanMode());
            // Pulling the port during the scan ends it, which the scanner reports through
            // AdvertiserScanStopped.
            SimulatedDevice.Ports[0].Unplugged = true;
            WaitFor(() => events.Stopped > 0);
        }

        [Fact]
        public void ComPortsAreListedWithTheirNames()
        {
            // A port without a friendly name is listed under its product name and port number.
            SimulatedDevice.Ports.Add(new VirtualComPort(4) { FriendlyName = null, ProductName = "Cable" });

            Assert.Equal(0, Facade.GetComPorts(out var all, false));

            Assert.Equal(new[] { "Virtual RS-485 Port (COM3)", "Cable (4)" }, all.Select(p => p.FriendlyName));
            Assert.Equal(new[] { 3, 4 }, all.Select(p => p.Port));
            Assert.Equal(SimulatedDevice.DefaultManufacturer, all[0].ManufacturerName);
        }

        [Fact]
        public async Task ConnectedSensorReadsAndWritesRegistersAndRecordData()
        {
            var sensor = await ScanAndConnect();

            // ScanAndConnect already registered these events, so a second registration is refused.
            Assert.False(Facade.RegisterForSensorConnectionEvents(events));
            Assert.Equal(0, await Facade.WriteRegister(sensor, SimulatedSensor.MeasuringPointRegister, ModbusText("Tank 7")));
            var read = await Facade.ReadRegister(sensor, SimulatedSensor.MeasuringPointRegister, SimulatedSensor.MeasuringPointLength);
            var record = await Facade.ReadRecordData(sensor);

            // The written text reads back unchanged, and the simulated sensor decodes it as Tank
            // 7.
            Assert.Equal(ModbusText("Tank 7"), read.Item2);
            Assert.Equal("Tank 7", DefaultSensor.GetMeasuringPoint());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, record.Item2);
            Assert.Equal(0, await Facade.DisconnectFromSensor(sensor));
            Assert.Equal(new[] { ConnectionState.Connected, ConnectionState.Disconnected }, events.States);
            Assert.Equal(new ushort[] { 3, 3 }, new[] { DefaultSensor.Registers[4352], DefaultSensor.Registers[4288] });
        }

        [Fact]
        public async Task RegisterCallsNeedTheConnectedSensorAndARegisterThatAnswers()
        {
            var sensor = await ScanAndConnect();
            // No simulated sensor sits at address 9, and this sensor's identity fields stay empty.
            var other = new SensorScanData { CommunicationType = CommunicationType.Wired1, RfAddress = new byte[0], ModbusAddress = 9, SensorType = SensorType.EASYLINE };

            // While the scanned sensor is connected, a register call or a connect for another
            // sensor fails with 108.
            Assert.Equal(108, (await Facade.ReadRegister(other, 2048, 2)).Item1);
            Assert.Equal(108, await Facade.ConnectToSensor(other));
            // Both register addresses lie above 65535; the read is refused as an invalid register
            // count and the write with 115.
            Assert.Equal((int)Error.ArcApi_InvalidRegistersCount, (await Facade.ReadRegister(sensor, 65604, 2)).Item1);
            Assert.Equal(115, await Facade.WriteRegister(sensor, 70000, new byte[2]));
            Assert.Equal((int)Error.Error_UnknownSensorDevice, await Facade.ConnectToSensor(new SensorScanData { CommunicationType = CommunicationType.Wired1, SensorType = "OTHER" }));
            Assert.Equal(0, await Facade.DisconnectFromSensor(sensor));

            // A sensor given without its identity is asked for it; one that does not answer fails to connect.
            var stored = new SensorScanData { CommunicationType = CommunicationType.Wired1, RfAddress = new byte[0], ModbusAddress = 1, SensorType = SensorType.EASYLINE };
            // No reference or serial number is given, so connecting reads them from the sensor at
            // address 1 into this object.
            Assert.Equal(0, await Facade.ConnectToSensor(stored));
            Assert.Equal(("10001", "20001"), (stored.RawReferenceNumber, stored.RawSerialNumber));
            await Facade.DisconnectFromSensor(stored);
            // Nothing else is connected now, so address 9 is actually asked; it fails for lack of
            // an answer, which is reported as ConnectFailed.
            Assert.Equal((int)Error.ArcApi_NoResponse, await Facade.ConnectToSensor(other));
            Assert.Equal(ConnectionState.ConnectFailed, events.States.Last());
            // The scan is left running for Dispose to stop. The USB provider has no Bluetooth
            // channel, so the Bluetooth sensor is refused as an invalid parameter.
            Assert.Equal(0, Facade.StartAdvertiserScan(SensorScanMode.GetAutomaticScanMode(), events));
            Assert.Equal((int)CommunicationExitStatus.eArcDev_notValidParameter, await Facade.ConnectToSensor(new SensorScanData { CommunicationType = CommunicationType.Bluetooth }));
        }

        [Fact]
        public void SensorFirmwareIsValidatedAndUpdatedWithProgress()
        {
            var sensor = ScanAndStop();
            // The first line names the default sensor's reference number 10001 and the new
            // version; a file naming 99999 is rejected.
            var good = FwFile("FW 10001 2.0.0\nimage");
            var progress = new List<float>();

            Assert.Equal(0, Facade.ValidateSensorFwFile(sensor, good, 1, 0));
            Assert.Equal((int)Error.ArcApi_InvalidFwFile, Facade.ValidateSensorFwFile(sensor, FwFile("FW 99999 2.0.0"), 1, 0));
            // The same file with 0 instead of 1 as the third argument is refused as an invalid
            // parameter.
            Assert.Equal((int)CommunicationExitStatus.eArcDev_notValidParameter, Facade.ValidateSensorFwFile(sensor, good, 0, 0));
            var result = Facade.UpdateSensor(sensor, good, 2, 0, p => progress.Add(p));

            Assert.Equal((0, "1.0.0", "2.0.0"), (result.Result, result.PreviousFirmwareVersion, result.NewFirmwareVersion));
            // Five progress calls arrive in steps of 25, from 0 to 100.
            Assert.Equal(new float[] { 0, 25, 50, 75, 100 }, progress);
            Assert.Equal("2.0.0", DefaultSensor.FirmwareVersion);
        }

        [Fact]
        public void WirelessAdaptersAreTheWiredSensorsWithAnArcWiPivot()
        {
            var pivot = new SimulatedSensor(2);
            // A second sensor sits at address 2 with register 46522 set to 1; after the scan the
            // facade reports it, and only it, as a wireless adapter.
            pivot.Registers[46522] = 1;
            SimulatedDevice.Ports[0].Sensors.Add(pivot);
            var progress = new List<float>();
            ScanAndStop();

            Assert.Equal(0, Facade.GetWirelessAdapters(out var adapters));
            var adapter = adapters.Single();
            Assert.Equal(2u, adapter.ModbusAddress);
            Assert.Equal(0, Facade.ValidateWirelessAdapterFwFile(adapter, FwFile("FW SDS_011 3.1")));
            Assert.Equal(0, Facade.UpdateWirelessAdapter(adapter, FwFile("FW SDS_011 3.1"), p => progress.Add(p)));
            Assert.Equal(100, progress.Last());
            // The update lands on the port's adapter firmware version, not on a sensor's.
            Assert.Equal("3.1", SimulatedDevice.Ports[0].AdapterFirmwareVersion);
        }

        [Fact]
        public void DongleCallsAnswerThatThereIsNoBluetoothOrZigbeeChannel()
        {
            const int notValid = (int)CommunicationExitStatus.eArcDev_notValidParameter;

            // The USB provider has no Bluetooth or Zigbee channel, so each dongle call returns
            // notValidParameter and both flags stay false.
            Assert.Equal(notValid, Facade.IsBluetoothConnectionActive(out var bluetooth));
            Assert.Equal(notValid, Facade.IsZigbeeCommunicationAvailable(out var zigbee));
            Assert.False(bluetooth || zigbee);
            Assert.Equal(new[] { notValid, notValid, notValid, notValid },
                new[] { Facade.ValidateBluetoothDeviceFwFile("x"), Facade.UpdateBluetoothDongle("x", null), Facade.ValidateZigbeeDongleFwFile("x"), Facade.UpdateZigbeeDongle("x", null) });
        }

        [Fact]
        public async Task ExitDisconnectsTheSensorsAndFreesThePorts()
        {
            // Exit ends a facade for good, so it runs on one of its own, joined as CommunicationFactory joins it;
            // the shared facade first lets go of the port.
            ScanAndStop();
            // The facade is built directly so that Exit ends only this one, not the shared facade
            // the other tests use.
            var facade = new CommunicationFacade(new UsbSupportedChannelsProvider(LoggingFactory.Instance), new DevicesScanner(LoggingFactory.Instance), LoggingFactory.Instance);
            facade.SetSupportedComPorts(Whitelist(SimulatedDevice.DefaultManufacturer));
            var sensor = new SensorScanData { CommunicationType = CommunicationType.Wired1, RfAddress = new byte[0], ModbusAddress = 1, SensorType = SensorType.EASYLINE };
            Assert.Equal(0, await facade.ConnectToSensor(sensor));

            facade.Exit();

            // Waits, under the device lock, for the disconnect that Exit causes to write register
            // 4352 of the simulated sensor before trying the port.
            WaitFor(() => { lock (SimulatedDevice.SyncRoot) { return DefaultSensor.Registers.ContainsKey(4352); } });
            var connected = -1;
            // Up to 100 tries 20 ms apart, about two seconds, until the shared facade can connect,
            // which needs the port that Exit freed.
            for (var tries = 0; tries < 100 && connected != 0; tries++)
            {
                await Task.Delay(20);
                connected = await Facade.ConnectToSensor(sensor);
            }
            Assert.Equal(0, connected);
        }
    }

    /// <summary>
    /// What the facade tells the page of a scan and of connections, as the scanner and the bound objects hear it.
    /// </summary>
    internal class SensorEvents : ISensorScanDelegate, ISensorConnectionDelegate
    {
        /// <summary>
        /// Counts scan starts, stops and dongle notices, raised by the scanner's callbacks.
        /// </summary>
        public int Started, Stopped, Dongles;
        /// <summary>
        /// Every scan result is kept in arrival order; the callbacks and the test's reads meet
        /// under the lock on this list.
        /// </summary>
        public readonly List<List<SensorScanData>> Results = new List<List<SensorScanData>>();
        public readonly List<ConnectionState> States = new List<ConnectionState>();

        public void AdvertiserScanStarted() => Started++;

        public void AdvertiserScanStopped() => Stopped++;

        public void NewDeviceScanResultAvailable(List<SensorScanData> scannedSensors, DeviceScanResult deviceScanResult)
        {
            lock (Results)
            {
                Results.Add(scannedSensors);
            }
        }

        public List<SensorScanData> First()
        {
            lock (Results)
            {
                return Results.FirstOrDefault();
            }
        }

        public List<SensorScanData> Last()
        {
            lock (Results)
            {
                return Results.LastOrDefault();
            }
        }

        public List<SensorScanData> LastFound()
        {
            lock (Results)
            {
                // Skips empty results; returns null until a result with sensors has come in.
                return Results.LastOrDefault(r => r.Count > 0);
            }
        }

        public void AdvancedDongle() => Dongles++;

        public void SensorConnectionStateChanged(SensorScanData sensor, ConnectionState connectionState) => States.Add(connectionState);
    }
}
