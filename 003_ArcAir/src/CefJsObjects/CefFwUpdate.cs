/*
 * Exposes firmware-update operations to the embedded browser page for sensors, wireless adapters,
 * Bluetooth dongles and Zigbee dongles: checking presence, validating a firmware file and
 * updating. Sensor calls take the sensor as JSON and go through the base class helpers, which
 * return an error code without calling the facade when the JSON is null or deserializes to null.
 * Update calls report progress by running a named JavaScript function in the browser, under the
 * lock shared by all CEF objects. Presence queries return JSON holding a flag or a list together
 * with an integer error code.
 */
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Interfaces;
using ArcAir.Common;
using ArcAir.Logging;
using CefSharp.Wpf;
using Newtonsoft.Json;
using System.Collections.Generic;
using Arc.Common.Interfaces;

namespace ArcAir.CefJsObjects
{
	public class CefFwUpdate : CefObjectWithAppSettings
	{
		private readonly ILoggingAdapter logger;

		public CefFwUpdate(ChromiumWebBrowser browser, IConfigurationHandler configurationHandler,
			ICommunicationFacade communicationFacade) : base(browser, configurationHandler, communicationFacade)
		{
			logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
		}

		public int ValidateSensorFwFile(string serializedSensor, string path, int opLevel, int opLevelPwd)
		{
			return DeserializeSensorAndExecFunc(serializedSensor, s =>
				CommunicationFacade.ValidateSensorFwFile(s, path, (uint) opLevel, (uint) opLevelPwd));
		}

		/// <summary>
		/// Returns JSON rather than an int: either the facade result is serialized, or, if the
		/// sensor cannot be read, a result carrying only the error code.
		/// </summary>
		public string UpdateSensor(string serializedSensor, string path, int opLevel, int opLevelPwd, string progressCallbackName)
		{
			// Builds a call such as onProgress(42) from the callback name and the percentage and
			// queues it in the browser. The shared static lock keeps progress scripts from
			// different objects from being issued at the same time.
			ProgressCallback progressCallback =
				percentCompleted =>
				{
					lock (CallbackLock)
					{
						Browser.ExecuteScriptAsync(progressCallbackName + "(" + percentCompleted + ")");
					}
				};

			return DeserializeSensorAndExecFirmwareFunc(serializedSensor, s =>
				CommunicationFacade.UpdateSensor(s, path, (uint) opLevel, (uint) opLevelPwd, progressCallback));
		}

		public string GetWirelessAdapters()
		{
			// The facade fills adapters through an out parameter, and the list and the error are
			// serialized together whatever the error value.
			int error = CommunicationFacade.GetWirelessAdapters(out List<SensorScanData> adapters);

			var wirelessAdapters = new WirelessAdapters
			{
				Adapters = adapters,
				Error = error
			};

			return JsonConvert.SerializeObject(wirelessAdapters);
		}

		public int ValidateWirelessAdapterFwFile(string serializedSensor, string path)
		{
			return DeserializeSensorAndExecFunc(serializedSensor, s =>
				CommunicationFacade.ValidateWirelessAdapterFwFile(s, path));
		}

		public int UpdateWirelessAdapter(string serializedSensor, string path, string progressCallbackName)
		{
			ProgressCallback progressCallback =
				percentCompleted =>
				{
					lock (CallbackLock)
					{
						Browser.ExecuteScriptAsync(progressCallbackName + "(" + percentCompleted + ")");
					}
				};

			return DeserializeSensorAndExecFunc(serializedSensor, s =>
				CommunicationFacade.UpdateWirelessAdapter(s, path, progressCallback));
		}

		public string HasBluetoothDongle()
		{
			int error = 0;
			bool hasDongle;
			// Under the UWP configuration the facade is not asked, and the result is no dongle
			// with error 0.
			if (AppConfiguration.CommunicationConfiguration == CommunicationConfiguration.Uwp)
			{
				hasDongle = false;
			}
			else
			{
				error = CommunicationFacade.IsBluetoothConnectionActive(out hasDongle);
			}

			var dongleExistence = new DongleExistence
			{
				HasDongle = hasDongle,
				Error = error
			};

			return JsonConvert.SerializeObject(dongleExistence);
		}

		public int ValidateBluetoothDongleFwFile(string path)
		{
			return CommunicationFacade.ValidateBluetoothDeviceFwFile(path);
		}

		public int UpdateBluetoothDongle(string path, string progressCallbackName)
		{
			ProgressCallback progressCallback =
				percentCompleted =>
				{
					lock (CallbackLock)
					{
						Browser.ExecuteScriptAsync(progressCallbackName + "(" + percentCompleted + ")");
					}
				};

			return CommunicationFacade.UpdateBluetoothDongle(path, progressCallback);
		}

		public string HasZigbeeDongle()
		{
			int error = CommunicationFacade.IsZigbeeCommunicationAvailable(out var dongleExists);

			var data = new DongleExistence
			{
				HasDongle = dongleExists,
				Error = error
			};

			return JsonConvert.SerializeObject(data);
		}

		public int ValidateZigbeeDongleFwFile(string path)
		{
			return CommunicationFacade.ValidateZigbeeDongleFwFile(path);
		}

		public int UpdateZigbeeDongle(string path, string progressCallbackName)
		{
			ProgressCallback progressCallback =
				percentCompleted =>
				{
					lock (CallbackLock)
					{
						Browser.ExecuteScriptAsync(progressCallbackName + "(" + percentCompleted + ")");
					}
				};

			return CommunicationFacade.UpdateZigbeeDongle(path, progressCallback);
		}
	}
}
