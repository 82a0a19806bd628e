/*
 * Drives the PC-as-peripheral transfer end to end. Each test builds a fresh facade through
 * CommunicationFactory with the Uwp channel provider and the configured mobile time-outs, then
 * starts advertising. A SimulatedPhone connects to the advertised service, answers notifications
 * by writing to the Input characteristic, and disconnects. The constructor clears the factory's
 * cached facade by reflection so that GetCommunicationHandler builds a new one. Dispose stops
 * advertising and puts the earlier facade back, because the factory field, SimulatedBluetooth and
 * the adapter held by BluetoothInstance are static and shared with the other tests of the Global
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Uwp.Ble;
using Arc.Communication.Uwp.PeripheralMode;
using ArcAir.BusinessLogic;
using ArcAir.Common;
using ArcAir.Logging;
using Windows.Devices.Bluetooth.Simulation;
using Xunit;

namespace ArcAir.Tests
{
    /// <summary>
    /// The transfer to a mobile device (the PC as BLE peripheral) through the facade as MainWindow builds it
    /// with the Uwp configuration and the App.config time-outs, down to a simulated phone.
    /// </summary>
    [Collection("Global")]
    public class MobileTransferTests : IDisposable
    {
        // The phone app knows the PC's service and its two characteristics (UwpBlePeripheralModeChannel).
        private static readonly Guid Service = Guid.Parse("1ebe1e9e-2496-474b-85ee-4f8a164b9a97");
        private static readonly Guid Input = Guid.Parse("75d7cf03-75ce-42ee-8491-ad0811ad665c");

        /// <summary>
        /// Private static cache inside CommunicationFactory; once it holds null, the next
        /// GetCommunicationHandler call builds a facade from the provider it is given.
        /// </summary>
        private static readonly FieldInfo SharedFacade = typeof(CommunicationFactory).GetField("communicationFacade", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the cached facade
        /// before the constructor clears it.
        /// </summary>
        private readonly object previousFacade = SharedFacade.GetValue(null);
        private readonly MobileEvents mobile = new MobileEvents();
        private readonly SimulatedPhone phone = new SimulatedPhone(0x5A5A00000001);
        private readonly ICommunicationFacade Facade;

        public MobileTransferTests()
        {
            SimulatedBluetooth.Reset();
            // Drops the held adapter so the new facade acquires the freshly reset simulated one.
            BluetoothInstance.ReleaseAdapter();
            SharedFacade.SetValue(null, null);
            var configuration = new ConfigurationHandler(LoggingFactory.Instance).GetAppConfiguration();
            Facade = CommunicationFactory.Instance.GetCommunicationHandler(
                new UwpSupportedChannelsProvider(configuration.MobileCommunicationTimeOuts, LoggingFactory.Instance));
        }

        public void Dispose()
        {
            Facade.StopMobileScan();
            SharedFacade.SetValue(null, previousFacade);
        }

        /// <summary>
        /// Reads come back as fixed 20-byte packets, so expected values are zero-padded:
        /// Packet(177, 0, 0xAA) is 177, 0, 0xAA followed by 17 zeros. Passing more than 20 bytes
        /// makes CopyTo throw.
        /// </summary>
        private static byte[] Packet(params byte[] bytes)
        {
            var packet = new byte[20];
            bytes.CopyTo(packet, 0);
            return packet;
        }

        private void StartAndConnectPhone()
        {
            Assert.Equal(0, Facade.StartMobileScan("ArcAir", mobile));
            Assert.True(phone.Connect(Service));
        }

        [Fact]
        public void PhoneAnswersThePcAndTheConnectionIsReported()
        {
            StartAndConnectPhone();
            // The PC's write reaches the phone as a notification, and the handler answers at once,
            // so the answer is already waiting when ReadFromMobile runs.
            phone.Notified += request => phone.Write(Input, new byte[] { (byte)TransferCommands.ResponseDeviceName, (byte)'P', (byte)'1' });

            // With true the write waits for the phone's answer, which is why the silent-phone test
            // takes the full time-out.
            Assert.Equal(0, Facade.WriteToMobile(new byte[] { (byte)TransferCommands.RequestDeviceName }, true));
            Assert.Equal(Packet((byte)TransferCommands.RequestDeviceName), Assert.Single(phone.Received));
            Assert.Equal(0, Facade.ReadFromMobile(out var answer));
            Assert.Equal(Packet((byte)TransferCommands.ResponseDeviceName, (byte)'P', (byte)'1'), answer);

            phone.Disconnect();
            Assert.Equal(new[] { ConnectionState.Connexion, ConnectionState.NoConnectionExisting }, mobile.States);
            Assert.Equal(0, Facade.StopMobileScan());
            // Once advertising has stopped, a new phone finds no service to connect to.
            Assert.False(new SimulatedPhone(0x5A5A00000002).Connect(Service));
        }

        [Fact]
        public void FilePacketsAreReadInTheirSequenceOrder()
        {
            StartAndConnectPhone();
            // The phone sends sequence number 1 before 0; the reads must still come back ordered
            // by that second byte.
            phone.Notified += request =>
            {
                phone.Write(Input, new byte[] { (byte)TransferCommands.Response1FileTransferMobileToPc, 1, 0xBB });
                phone.Write(Input, new byte[] { (byte)TransferCommands.Response1FileTransferMobileToPc, 0, 0xAA });
            };

            Assert.Equal(0, Facade.WriteToMobile(new byte[] { (byte)TransferCommands.RequestFileTransferMobileToPc }, true));
            Assert.Equal(0, Facade.ReadFromMobile(out var first));
            Assert.Equal(0, Facade.ReadFromMobile(out var second));
            // 177 is the first byte the phone sent, the value of Response1FileTransferMobileToPc.
            Assert.Equal(Packet(177, 0, 0xAA), first);
            Assert.Equal(Packet(177, 1, 0xBB), second);
        }

        [Fact]
        public void WritesFailWithoutAPhoneOrItsAnswer()
        {
            // No scan has been started, so there is no phone and the write fails with 20.
            Assert.Equal(20, Facade.WriteToMobile(new byte[] { 1 }, false));
            StartAndConnectPhone();
            // Even with a phone connected, an empty payload is refused with 115.
            Assert.Equal(115, Facade.WriteToMobile(new byte[0], false));

            // The phone stays silent: the wait ends after TIME_OUT_MOBILE_CONNECTION_WRITE_TO_MOBILE_OPERATION (App.config).
            var watch = Stopwatch.StartNew();
            Assert.Equal(20, Facade.WriteToMobile(new byte[] { (byte)TransferCommands.RequestDeviceId }, true));
            // The range brackets the configured wait with room for a slow run; a much shorter time
            // would mean the write did not wait.
            Assert.InRange(watch.ElapsedMilliseconds, 4900, 9000);
        }

        [Fact]
        public void StartIsRefusedWithoutAdapterOrPeripheralRole()
        {
            SimulatedBluetooth.IsPeripheralRoleSupported = false;
            Assert.Equal(1159, Facade.StartMobileScan("ArcAir", mobile));

            // The adapter is released before each attempt so the facade looks it up again and sees
            // the changed simulation.
            BluetoothInstance.ReleaseAdapter();
            SimulatedBluetooth.AdapterPresent = false;
            Assert.Equal(120, Facade.StartMobileScan("ArcAir", mobile));

            // A refused start leaves no session behind; a second start while advertising is refused by the facade.
            BluetoothInstance.ReleaseAdapter();
            SimulatedBluetooth.Reset();
            Assert.Equal(0, Facade.StartMobileScan("ArcAir", mobile));
            Assert.Equal((int)CommunicationExitStatus.eDPAPIComLayer_alreadyRunning, Facade.StartMobileScan("ArcAir", mobile));
        }

        private class MobileEvents : IMobileConnectionDelegate
        {
            /// <summary>
            /// States are filled in the order the facade reports changes, and the assertions
            /// compare that order.
            /// </summary>
            public readonly List<ConnectionState> States = new List<ConnectionState>();

            public void MobileConnectionStateChanged(ConnectionState newState) => States.Add(newState);
        }
    }
}
