/*
 * Checks the JSON and register-byte helpers that the browser-bound objects inherit, through a
 * nested subclass whose members only forward to them. Static helpers are called directly, while
 * instance ones run on an object created without any constructor, so no browser is needed.
 */
using System;
using System.Runtime.CompilerServices;
using Arc.Communication.Common.Data;
using ArcAir.CefJsObjects;
using Xunit;

namespace ArcAir.Tests
{
    // The bound objects need a browser (a WPF control) to run; their base's JSON and byte-list rules do not,
    // so the probe is made without running its constructor (which loads the browser type).
    public class BoundObjectTests
    {
        private class Probe : CefObject
        {
            /// <summary>
            /// Never runs: the instance comes from GetUninitializedObject, so the null arguments
            /// are never passed on.
            /// </summary>
            private Probe() : base(null, null) { }
            public static string Encode(byte[] bytes) => EncodeByteArrayAsString(bytes);
            public static byte[] Decode(string str) => DecodeStringAsByteArray(str);
            public int Sensor(string json, out SensorScanData sensor) => DeserializeSensor(json, out sensor);
            /// <summary>
            /// The callbacks return 7 and result 0, values a caller can tell apart from the 135
            /// returned when the JSON yields no sensor.
            /// </summary>
            public int Exec(string json) => DeserializeSensorAndExecFunc(json, s => 7);
            public string Firmware(string json) => DeserializeSensorAndExecFirmwareFunc(json, s => new SensorFirmwareUpdateResult(0, "1.0", "1.1"));
        }

        [Fact]
        public void RegisterContentTravelsAsAListOfByteValues()
        {
            Assert.Equal("[1,20,255]", Probe.Encode(new byte[] { 1, 20, 255 }));
            Assert.Equal("[]", Probe.Encode(null));
            Assert.Equal(new byte[] { 1, 20, 255 }, Probe.Decode("[1,20,255]"));
            Assert.Empty(Probe.Decode("[]"));
            // 256 does not fit a byte, so decoding throws instead of wrapping to 0.
            Assert.Throws<OverflowException>(() => Probe.Decode("[256]"));
        }

        [Fact]
        public void SensorJsonIsReadOrAnsweredWithInvalidData()
        {
            var probe = (Probe)RuntimeHelpers.GetUninitializedObject(typeof(Probe));

            Assert.Equal(0, probe.Sensor("{\"_commType\":3,\"_modbusAddress\":5,\"_measuringPoint\":\"MP1\"}", out var sensor));
            Assert.Equal(("MP1", 5u), (sensor.MeasuringPoint, sensor.ModbusAddress));
            Assert.Equal(135, probe.Exec("null"));
            Assert.Equal(7, probe.Exec("{}"));
            Assert.Contains("\"result\":135", probe.Firmware(null));
            Assert.Contains("\"result\":0", probe.Firmware("{}"));
        }
    }
}
