using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Arc.Communication.Common.Enums;
using Windows.Devices.Bluetooth.Simulation;
using Xunit;
using Constants = Arc.Communication.Uwp.Ble.Constants;

namespace ArcAir.Tests
{
    /// <summary>
    /// The BLE firmware update through the facade, on a simulated sensor whose firmware version is one of the
    /// firmware types SensorFwUpdater knows ("AN 101 410": the one-bank layout, here special function 3).
    /// </summary>
    public partial class BleSensorTests
    {
        private SimulatedFirmwareSensor AddFirmwareSensor()
        {
            var sensor = new SimulatedFirmwareSensor(0xC0FFEE000003, Guid.Parse(Constants.BleSensorService),
                Guid.Parse(Constants.BleSensorNotifySendCharacteristic), Guid.Parse(Constants.BleSensorNotifyReceiveCharacteristic));
            sensor.Advertisements.Add(ExtendedFrame(4712, 816, "Tank 3", 7f));
            void Set(uint address, byte[] data)
            {
                for (var i = 0; i < data.Length / 2; i++)
                {
                    sensor.Registers[address + (uint)i] = (ushort)((data[2 * i] << 8) | data[2 * i + 1]);
                }
            }
            Set(1032, ModbusText("AN 101 410", 16));
            Set(1048, ModbusText("BL 01.00", 16));
            // The special-function register names bank 3.
            Set(8480, new byte[] { 0, 0, 0, 0, 0, 3, 0, 0 });
            SimulatedBluetooth.Sensors.Add(sensor);
            return sensor;
        }

        /// <summary>A firmware file named after its version; its bank 3 starts with the version the sensor then reports.</summary>
        private static string FirmwareFile(string bootLoader, int bankLength)
        {
            var path = Path.Combine(Path.GetTempPath(), "AN 101 411 " + Guid.NewGuid().ToString("N") + ".fw");
            var image = ModbusText("AN 101 411", 16).Concat(Enumerable.Range(0, bankLength - 16).Select(i => (byte)i));
            File.WriteAllLines(path, new[] { "FwFileVersion=AN 101 411", "FwMinVersion=AN 101 400", "FwMaxVersion=AN 101 499",
                "BootLoaderVersion=" + bootLoader, "Bank3=" + Convert.ToHexString(image.ToArray()) });
            return path;
        }

        [Fact]
        public void BleSensorFirmwareIsValidatedAndFlashedWithProgress()
        {
            var simulated = AddFirmwareSensor();
            var sensor = Scan(4).Single(s => s.MeasuringPoint == "Tank 3");
            Facade.StopAdvertiserScan();
            var file = FirmwareFile("BL 01.00", 144);
            var progress = new List<float>();

            Assert.Equal(0, Facade.ValidateSensorFwFile(sensor, file, 1, 0));
            var result = Facade.UpdateSensor(sensor, file, 1, 0, p => progress.Add(p));

            Assert.Equal((0, "AN 101 410", "AN 101 411"), (result.Result, result.PreviousFirmwareVersion, result.NewFirmwareVersion));
            Assert.Equal(new float[] { 0, 45 }.Concat(Enumerable.Range(90, 10).Select(p => (float)p)), progress);
            Assert.Equal(144, simulated.Firmware.Length);
            Assert.False(simulated.IsLinked);
            File.Delete(file);
        }

        [Fact]
        public void BleFirmwareIsRefusedAsTheOperatorLevelTheFileItsBankAndTheSensorSay()
        {
            var simulated = AddFirmwareSensor();
            var sensor = Scan(4).Single(s => s.MeasuringPoint == "Tank 3");
            Facade.StopAdvertiserScan();
            var wrongBootLoader = FirmwareFile("BL 02.00", 144);
            var oddBank = FirmwareFile("BL 01.00", 100);

            Assert.Equal((int)CommunicationExitStatus.eArcDev_notValidParameter, Facade.ValidateSensorFwFile(sensor, oddBank, 3, 0));
            Assert.Equal(60, Facade.ValidateSensorFwFile(sensor, wrongBootLoader + ".missing", 1, 0));
            Assert.Equal(63, Facade.ValidateSensorFwFile(sensor, wrongBootLoader, 1, 0));
            // A bank that is no multiple of 72 bytes passes the rules; flashing refuses it before any package.
            Assert.Equal(0, Facade.ValidateSensorFwFile(sensor, oddBank, 1, 0));
            var result = Facade.UpdateSensor(sensor, oddBank, 1, 0, null);
            Assert.Equal((71, null), (result.Result, result.NewFirmwareVersion));

            // A package that fails for good (the sensor goes out of reach before it) ends the transfer with its code.
            // (The update above wrote special function 0 into register 8480, which the stand-in keeps; it names bank 3 again.)
            simulated.Registers[8482] = 3;
            var file = FirmwareFile("BL 01.00", 144);
            var progress = new List<float>();
            result = Facade.UpdateSensor(sensor, file, 1, 0, p => { progress.Add(p); simulated.OutOfReach = true; });
            Assert.Equal(115, result.Result);
            Assert.Equal(new float[] { 0 }, progress);
            // A special-function register that does not answer ends the update with that read's code.
            simulated.OutOfReach = false;
            simulated.Registers.Remove(8480);
            Assert.Equal(116, Facade.ValidateSensorFwFile(sensor, file, 1, 0));
            File.Delete(wrongBootLoader);
            File.Delete(oddBank);
            File.Delete(file);
        }
    }
}
