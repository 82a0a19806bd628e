/*
 * Connects a browser front end to the communication layer for BLE advertiser scanning. JavaScript
 * calls the public methods to start, restart or stop a scan and to read or set COM ports, and the
 * communication facade reports back through the ISensorScanDelegate methods. A start stores the
 * scan mode and four JavaScript callbacks under CallbackLock, and each delegate method takes the
 * same lock, runs its callback and blocks until the browser answers. Stopping clears the start,
 * stop and result callbacks, so later scan events reach no JavaScript. A separate power listener
 * tells JavaScript about suspend and resume, and reinitializes the Bluetooth adapter on resume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Arc.Common.Interfaces;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using ArcAir.Logging;
using Arc.Communication.Uwp.Ble;

namespace ArcAir.CefJsObjects {
    /// <summary>
    /// C# object bound to the client part of the application (JavaScript etc.).
    /// The object supports device scanning, COM port configuration and power mode notifications.
    /// </summary>
    internal class CefScanner : CefObject, ISensorScanDelegate {
        #region data members

        /// <summary>
        /// JSON snapshots of whitelisted sensors, one per scan batch. Entries are added only while
        /// the debug flag is on, and the whole list is written to a file after each addition.
        /// </summary>
        private readonly List<string> authlogHl2ProblemStringsSample = new List<string>();
        /// <summary>
        /// Measuring points that IsWhitelisted matches against.
        /// </summary>
        private readonly List<string> whitelistedSensors = new List<string>();
        /// <summary>
        /// Receives the strings "Suspend" or "Resume". It stays null until StartSuspendListener
        /// runs.
        /// </summary>
        private IJavascriptCallback _suspendCallback;
        /// <summary>
        /// While false, the sample-collecting block in NewDeviceScanResultAvailable is skipped.
        /// </summary>
        private static readonly bool DebugSaveSensorScanningResults = false;
        private readonly ILoggingAdapter _logger;
        /// <summary>
        /// Scan mode of the last start that passed the callback check. RestartAdvertiserScan reuses
        /// it and returns 3002 while it is null.
        /// </summary>
        private SensorScanMode _usedSensorScanMode;
        /// <summary>
        /// These callbacks are set together by the private StartAdvertiserScanMode and read under
        /// CallbackLock by the delegate methods.
        /// </summary>
        private IJavascriptCallback _scanStartedCallback;
        private IJavascriptCallback _scanStoppedCallback;
        private IJavascriptCallback _scanResultCallback;
        private IJavascriptCallback _advancedDongleCallback;

        #endregion data members


        #region constructors

        public CefScanner(
                            ChromiumWebBrowser browser,
                            ICommunicationFacade communicationFacade) : base(
                                                                                browser,
                                                                                communicationFacade) {
            // The logger is keyed to the runtime type, so a subclass would log under its own name.
            _logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        #endregion constructors

        #region interfaces members overrides (ISensorScanDelegate)

        #region ISensorScanDelegate implementation

        /// <summary>
        /// Listen if the host OS is going suspended (lid closing, ...) to stop BLE scanning so we don't open connections 
        /// When resumed, we restart the BLE adapter
        /// </summary>
        /// <param name="suspendCallback"></param>
        public void StartSuspendListener(IJavascriptCallback suspendCallback) {
            // The handler is removed before it is added, so repeated calls keep a single
            // subscription and each power event is delivered once. The field below keeps only
            // the last callback passed in.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            _suspendCallback = suspendCallback;
            _logger.Information("CefScanner: StartSuspendListener");
        }
        /// <summary>
        /// The handler is subscribed only by StartSuspendListener, which also stores
        /// _suspendCallback. Suspend is forwarded at once. Resume first restarts the adapter and
        /// then notifies JavaScript.
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            switch(e.Mode) {
                case PowerModes.Resume:
                    _logger.Information("CefScanner: PowerModeChanged - Resume signal at {0}", DateTime.UtcNow);
                    try {
                        _logger.Information("stop and restart the ble adapter");
                        StopAndRestartBleAdapter();
                        _logger.Information("StopAndRestartBleAdapter done");
                    } catch(Exception ex) {
                        _logger.Error(ex, "CefScanner: Error while trying to stop the ble advertiser");
                    } finally {
                        // The finally block sends "Resume" even when the adapter restart threw.
                        _suspendCallback.ExecuteAsync("Resume");
                    }
                    break;
                case PowerModes.Suspend:
                    _logger.Information("CefScanner: PowerModeChanged - Suspend signal at {0}", DateTime.UtcNow);
                    _suspendCallback.ExecuteAsync("Suspend");
                    break;
                default:
                    // Other power modes, such as StatusChange, are only logged and not forwarded.
                    _logger.Information("PowerModeChanged - Suspend signal: {0}", e.Mode);
                    break;
            }            
        }

        /// <summary>
        /// The running scan is stopped before the adapter is reinitialized. Failures are logged and
        /// rethrown to OnPowerModeChanged. The stored callbacks and _usedSensorScanMode stay as
        /// they are, so RestartAdvertiserScan still has a mode to use.
        /// </summary>
        private void StopAndRestartBleAdapter() {
            try {
                CommunicationFacade.StopAdvertiserScan();
                BluetoothInstance.ReinitializeAdapter(LoggingFactory.Instance);
                _logger.Information("CefScanner: BLE adapter stopped and restarted");
            } catch(Exception ex) {
                _logger.Error(ex, "CefScanner: Error while trying to stop and restart the ble adapter");
                throw;
            }
        }

        /// <summary>
        /// Starts a scan with the default manual mode. It returns the private overload's code: 133
        /// if any callback is null, otherwise the facade's result.
        /// </summary>
        public int StartAdvertiserScan(
                                        IJavascriptCallback scanStarted,
                                        IJavascriptCallback scanStopped,
                                        IJavascriptCallback scanResultCallback,
                                        IJavascriptCallback advancedDongle) {
            _logger.Debug("StartAdvertiserScan called");
            SensorScanMode scanMode = SensorScanMode.GetDefaultManualScanMode();
            int result = this.StartAdvertiserScanMode(scanMode, scanStarted, scanStopped, scanResultCallback, advancedDongle);
            _logger.Debug("Error: " + result);
            return result;
        }

        /// <summary>
        /// JavaScript entry point for a scan mode passed as a serialized string. The base-class
        /// helper deserializes it and runs the lambda, and the lambda's return value from the
        /// private overload becomes this method's result.
        /// </summary>
        public int StartAdvertiserScanMode(
                                        string serializedScanMode,
                                        IJavascriptCallback scanStarted,
                                        IJavascriptCallback scanStopped,
                                        IJavascriptCallback scanResultCallback,
                                        IJavascriptCallback advancedDongle) {
            return this.DeserializeScanModeAndExecFunc(
                            serializedScanMode,
                            // necháme tu closure zabrať stav
                            scanMode => {
                                const int errorCode = 0;
                                _logger.Debug("StartAdvertiserScanMode called");
                                try {
                                    return this.StartAdvertiserScanMode(scanMode, scanStarted, scanStopped, scanResultCallback, advancedDongle);
                                } finally {
                                    _logger.Debug("Error: " + errorCode);
                                }
                            });
        }

        /// <summary>
        /// Clearing the three callbacks under the lock makes any delegate call that arrives
        /// afterwards skip JavaScript. The advanced dongle callback and _usedSensorScanMode are
        /// kept. The method returns 0 unless the facade throws.
        /// </summary>
        public int StopAdvertiserScan() {
            _logger.Debug("StopBleScan called");
            lock (CallbackLock) {
                this.CommunicationFacade.StopAdvertiserScan();
                _scanStartedCallback = null;
                _scanStoppedCallback = null;
                _scanResultCallback = null;
            }
            _logger.Debug("Error: " + 0);
            return 0;
        }

        /// <summary>
        /// Stops the scan and starts it again with the last mode. The lock is held for the whole
        /// sequence, including the 500 ms pause, so delegate callbacks wait until the restart
        /// returns.
        /// </summary>
        public int RestartAdvertiserScan() {
            _logger.Debug("RestartAdvertiserScan called");
            int errorCode = 0;
            lock (CallbackLock) {
                if (_usedSensorScanMode != null) {
                    try {
                        this.CommunicationFacade.StopAdvertiserScan();
                        Thread.Sleep(500);
                        errorCode = this.CommunicationFacade.StartAdvertiserScan(_usedSensorScanMode, this);
                        _logger.Debug("Error: " + errorCode);
                    } catch (Exception e) {
                        // 3001 means the facade threw during the stop or start. 3002 below means
                        // no scan had been started yet.
                        errorCode = 3001;
                        _logger.Error(e, "Error: " + errorCode);
                    }
                } else {
                    errorCode = 3002;
                    _logger.Debug("Error: " + errorCode);
                }
            }
            _logger.Debug("Error: " + errorCode);
            return errorCode;
        }

        public string GetAvailComPorts() {
            List<AvailComPort> comPorts;
            // The facade's error code is returned in the JSON next to the list instead of being
            // thrown. For example, {"ComPorts":[...],"Error":0}.
            int errorCode = this.CommunicationFacade.GetComPorts(out comPorts, false);
            return JsonConvert.SerializeObject(new AvailComPorts {
                ComPorts = comPorts,
                Error = errorCode
            });
        }

        /// <summary>
        /// The port list is applied only when parsing returned 0. A null string or the JSON text
        /// "null" yields InvalidData and skips the facade. Malformed JSON throws from JsonConvert
        /// and reaches the caller.
        /// </summary>
        public int SetSupportedComPorts(string serializedComPorts) {
            int errorCode = StringToListConverter(
                                                        serializedComPorts,
                                                        out List<SupportedComPort> comPorts);
            if (errorCode == 0) {
                errorCode = this.CommunicationFacade.SetSupportedComPorts(comPorts);
            }
            return errorCode;
        }

        /// <summary>
        /// Runs the JavaScript start callback and blocks inside the lock until it finishes. If the
        /// callback is already disposed, no task is created and the method returns early, skipping
        /// the final success log.
        /// </summary>
        public void AdvertiserScanStarted() {
            lock (CallbackLock) {
                _logger.Debug("AdvertiserScanStarted called");
                if (_scanStartedCallback != null && !Browser.IsDisposed) {
                    Task<JavascriptResponse> callbackTask = null;
                    if (!_scanStartedCallback.IsDisposed) {
                        callbackTask = _scanStartedCallback.ExecuteAsync();
                    }
                    if (callbackTask == null) {
                        _logger.Debug(
                                       "AdvertiserScanStarted returned by IsDisposed\r\n(or by Browser.IsDisposed)");
                        return;
                    }
                    // Blocking here keeps the lock held until the browser replies, so a stop or
                    // restart cannot swap the callbacks in the meantime.
                    callbackTask.Wait();
                 _logger.Debug(
                                                                        !callbackTask.Result.Success
                                                            ? "AdvertiserScanStarted"
                                                            : "AdvertiserScanStarted success",
                                                            callbackTask.Result.Message);
                }
                _logger.Debug("AdvertiserScanStarted succeeded");
            }
        }

        /// <summary>
        /// Same blocking pattern as AdvertiserScanStarted, but without the callback IsDisposed
        /// check. The task is disposed once it completes.
        /// </summary>
        public void AdvertiserScanStopped() {
            lock (CallbackLock) {
                _logger.Debug("AdvertiserScanStopped called");

                if (_scanStoppedCallback != null && !Browser.IsDisposed) {
                    using (Task<JavascriptResponse> callbackTask = _scanStoppedCallback.ExecuteAsync()) {
                        callbackTask.Wait();
                        _logger.Debug(!callbackTask.Result.Success ? "AdvertiserScanStopped" : "AdvertiserScanStopped success", callbackTask.Result.Message);
                    }
                }
                _logger.Debug("AdvertiserScanStopped succeeded");
            }
        }

        /// <summary>
        /// The JSON is built before the lock is taken, so the lock covers only the callback call. A
        /// null sensors list is logged as an empty count and serialized as null.
        /// </summary>
        public void NewDeviceScanResultAvailable(List<SensorScanData> sensors, DeviceScanResult result) {
            if (_logger.IsDevicesScanningEnhancedLoggingEnabled()) {
                _logger.Debug("NewDeviceScanResultAvailable called; Sensor count: " + sensors?.Count);
            }
            string serializedScanResult = JsonConvert.SerializeObject(new ScanResult {
                Sensors = sensors,
                Result = result
            });

            lock (CallbackLock) {
                if (_scanResultCallback != null && !Browser.IsDisposed) {
                    using (Task<JavascriptResponse> callbackTask = _scanResultCallback.ExecuteAsync(serializedScanResult)) {
                        callbackTask.Wait();
                        _logger.Debug(
                                        !callbackTask.Result.Success
                            ? "NewDeviceScanResultAvailable"
                            : "NewDeviceScanResultAvailable success",
                                        callbackTask.Result.Message);
                    }
                }
            }

            // Zberáme aj závady senzorov tu
            if (DebugSaveSensorScanningResults) {
                // This local list shadows the field of the same name, while IsWhitelisted still
                // reads the field.
                var whitelistedSensors = sensors.Where(IsWhitelisted).ToList();
                if (whitelistedSensors.Count > 0) {
                    authlogHl2ProblemStringsSample.Add(JsonConvert.SerializeObject(new {
                        DateTime = DateTime.Now,
                        Array = whitelistedSensors
                    }));
                    // Rewrites the file with every sample collected so far, not just the new one.
                    SalvageAuthLogHl2ProblemSample();
                }
            }

            if (_logger.IsDevicesScanningEnhancedLoggingEnabled()) {
                    _logger.Debug("NewDeviceScanResultAvailable succeeded");
            }
        }

        /// <summary>
        /// File.Create overwrites any earlier file in the common application data folder. With two
        /// samples A and B, the content is "[\r\nA,\r\nB\r\n]\r\n", a JSON array.
        /// </summary>
        private void SalvageAuthLogHl2ProblemSample() {
            // create a file with salvaged data in the common application data folder
            using (FileStream fs = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"AL_HL2_sample.json"))) {
                // Add some text to file
                Byte[] content = new UTF8Encoding(true).GetBytes("[\r\n" + string.Join(",\r\n", authlogHl2ProblemStringsSample) + "\r\n]\r\n");
                fs.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Forwards the facade's advanced-dongle notification to JavaScript with no arguments. This
        /// callback is set by a start and is not cleared by StopAdvertiserScan.
        /// </summary>
        public void AdvancedDongle() {
            lock (CallbackLock) {
                if (_advancedDongleCallback != null && !Browser.IsDisposed) {
                    using (Task<JavascriptResponse> callbackTask = _advancedDongleCallback.ExecuteAsync()) {
                        callbackTask.Wait();
                        _logger.Debug(!callbackTask.Result.Success ? "AdvancedDongle fail" : "AdvancedDongle success", callbackTask.Result.Message);
                    }
                }
            }
        }

        #endregion members


        #region private members

        /// <summary>
        /// Maps each received entry through GetSupportedComPort, keeping order. For example, a
        /// two-element JSON array gives two SupportedComPort items and returns 0.
        /// </summary>
        private static int StringToListConverter(string serializedComPorts, out List<SupportedComPort> comPorts) {
            if (serializedComPorts == null) {
                comPorts = null;
                return (int)ResultCode.InvalidData;
            }

            List<ArcAir.Models.ReceivedSupportedComPort> receivedComPorts =
                        JsonConvert.DeserializeObject<List<ArcAir.Models.ReceivedSupportedComPort>>(serializedComPorts);
            if (receivedComPorts == null) {
                comPorts = null;
                return (int)ResultCode.InvalidData;
            }

            comPorts = new List<SupportedComPort>();
            foreach (ArcAir.Models.ReceivedSupportedComPort receivedComPort in receivedComPorts) {
                comPorts.Add(receivedComPort.GetSupportedComPort());
            }

            return 0;
        }

        /// <summary>
        /// If any of the four callbacks is null, it returns 133 and leaves the stored mode and
        /// callbacks unchanged. Otherwise it stores them before calling the facade, so delegate
        /// calls made during the start already find them. Facade exceptions are logged and
        /// rethrown.
        /// </summary>
        private int StartAdvertiserScanMode(
                                            SensorScanMode scanMode,
                                            IJavascriptCallback scanStarted,
                                            IJavascriptCallback scanStopped,
                                            IJavascriptCallback scanResultCallback,
                                            IJavascriptCallback advancedDongle) {
            int errorCode = 0;
            if (scanStarted == null || scanStopped == null || scanResultCallback == null || advancedDongle == null) {
                errorCode = 133;
            }
            lock (CallbackLock) {
                if (errorCode == 0) {
                    try {
                        _usedSensorScanMode = scanMode;
                        _scanStartedCallback = scanStarted;
                        _scanStoppedCallback = scanStopped;
                        _scanResultCallback = scanResultCallback;
                        _advancedDongleCallback = advancedDongle;
                        errorCode = this.CommunicationFacade.StartAdvertiserScan(scanMode, this);
                    } catch (Exception e) {
                        _logger.Error("Unknown exception occurred", e);
                        throw;
                    }
                }
            }
            return errorCode;
        }
        #endregion private members


        /// <summary>
        /// Uses an exact, case-sensitive List.Contains on MeasuringPoint, scanning the list once
        /// per sensor.
        /// </summary>
        private bool IsWhitelisted(SensorScanData data) {
            return whitelistedSensors.Contains(data.MeasuringPoint);
        }

        #endregion interfaces members overrides (ISensorScanDelegate)
    }
}
