/*
 * Base for objects the browser page calls into: it holds the browser and the communication facade
 * and turns JSON and text arguments from JavaScript into native values. The sensor and scan-mode
 * helpers deserialize first and run the supplied facade call only on success, so every caller gets
 * the same InvalidData code for missing input. Byte arrays cross the boundary as bracketed,
 * comma-separated lists.
 */
using CefSharp.Wpf;
using Arc.Common.Util;
using Arc.Communication.Common.Data;
using ArcAir.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Arc.Communication.Common;
using Arc.Communication.Common.Interfaces;

#pragma warning disable 1591

namespace ArcAir.CefJsObjects
{
    public class CefObject
    {
        protected readonly ICommunicationFacade CommunicationFacade;
        protected readonly ChromiumWebBrowser Browser;
        public CefObject (ChromiumWebBrowser browser, ICommunicationFacade communicationFacade)
        {
            Browser = browser;
            CommunicationFacade = communicationFacade;
        }

        /// <summary>
        /// Static, so one lock is shared by every CEF object instance and subclass.
        /// </summary>
        protected static readonly object CallbackLock = new object();
    
        /// <summary>
        /// Produces a JSON-style list: for example, {1, 255} becomes [1,255]. Null and empty arrays
        /// both give [].
        /// </summary>
        protected static string EncodeByteArrayAsString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "[]";
            }

            string[] itemsAsString = new string[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                itemsAsString[i] = bytes[i].ToString();
            }

            return "[" + string.Join(",", itemsAsString) + "]";
        }
        
        /// <summary>
        /// Reverses the encoder: [1,255] has its brackets stripped, is split on commas and parsed
        /// to {1, 255}. Any string of two characters or fewer, such as [], gives an empty array. An
        /// item over 255 or not numeric makes byte.Parse throw.
        /// </summary>
        protected static byte[] DecodeStringAsByteArray(string str)
        {
            if (str.Length <= 2)
            {
                return Array.Empty<byte>();
            }

            string[] itemsAsString = str.Substring(1, str.Length - 2).Split(',');
            byte[] bytes = new byte[itemsAsString.Length];
            for (int i = 0; i < itemsAsString.Length; i++)
            {
                bytes[i] = byte.Parse(itemsAsString[i]);
            }

            return bytes;
        }

        protected int DeserializeSensor(string serializedSensor, out SensorScanData sensor)
        {
            sensor = null;
            if (serializedSensor == null)
            {
                return (int) ResultCode.InvalidData;
            }

            // A JSON literal null yields null here and is reported as InvalidData. Malformed JSON
            // throws from the deserializer rather than returning a code.
            var data = JsonConvert.DeserializeObject<ReceivedSensorData>(serializedSensor);
            if (data == null)
            {
                return (int) ResultCode.InvalidData;
            }

            // Converts the received shape into the scan data the facade calls take.
            sensor = data.GetSensorScanData();
            return (int) ResultCode.Success;
        }
        
        protected int DeserializeSensorAndExecFunc(string serializedSensor, Func<SensorScanData, int> func)
        {
            int ret = DeserializeSensor(serializedSensor, out SensorScanData sensor);
            if (ret == (int) ResultCode.Success)
            {
                ret = func(sensor);
            }

            return ret;
        }

        /// <summary>
        /// The result is always a JSON string, so a deserialize failure is wrapped in a
        /// SensorFirmwareUpdateResult holding the error code.
        /// </summary>
        protected string DeserializeSensorAndExecFirmwareFunc(string serializedSensor, Func<SensorScanData, SensorFirmwareUpdateResult> func)
        {
            int ret = DeserializeSensor(serializedSensor, out SensorScanData sensor);
            if (ret == (int) ResultCode.Success)
            {
                return JsonConvert.SerializeObject(func(sensor));
            }

            return JsonConvert.SerializeObject(new SensorFirmwareUpdateResult(ret));
        }
        
        /// <summary>
        /// Works like the synchronous version but awaits the facade call. A failed deserialize
        /// completes without invoking func.
        /// </summary>
        protected async Task<int> DeserializeSensorAndExecFuncAsync(string serializedSensor, Func<SensorScanData, Task<int>> func)
        {
            int ret = DeserializeSensor(serializedSensor, out SensorScanData sensor);
            if (ret == (int) ResultCode.Success)
            {
                ret = await func(sensor);
            }

            return ret;
        }

        protected int DeserializeScanMode(string serializedScanMode, out SensorScanMode scanMode)
        {
            if (serializedScanMode == null)
            {
                scanMode = null;
                return (int) ResultCode.InvalidData;
            }

            scanMode = JsonConvert.DeserializeObject<SensorScanMode>(serializedScanMode);
            if (scanMode == null)
            {
                return (int) ResultCode.InvalidData;
            }

            return (int) ResultCode.Success;
        }
        
        protected int DeserializeScanModeAndExecFunc(string serializedScanMode, Func<SensorScanMode, int> func)
        {
            int ret = DeserializeScanMode(serializedScanMode, out SensorScanMode scanMode);
            if (ret == (int) ResultCode.Success)
            {
                ret = func(scanMode);
            }

            return ret;
        }

        /// <summary>
        /// Returns the result object itself and leaves serialization to the caller.
        /// </summary>
        protected SensorFirmwareUpdateResult DeserializeScanModeAndExecFirmwareFunc(string serializedScanMode, Func<SensorScanMode, SensorFirmwareUpdateResult> func)
        {
            int ret = DeserializeScanMode(serializedScanMode, out SensorScanMode scanMode);
            if (ret == (int) ResultCode.Success)
            {
                return func(scanMode);
            }

            return new SensorFirmwareUpdateResult(ret);
        }
    }
}
