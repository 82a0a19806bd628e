/*
 * Lets JavaScript in a CefSharp browser connect to sensors, disconnect from them, read and write
 * their registers and fetch recorded data, returning integer error codes or JSON strings. Sensors
 * arrive as serialized strings and are deserialized before each call goes to the communication
 * facade. Connect starts recording in the recorder singleton and disconnect stops it. Reads and
 * writes are logged to that recorder. Connection-state events from the facade are sent on to a
 * single JavaScript callback, and one lock is shared by registration, unregistration and event
 * delivery.
 */
using System;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Inputs;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Common.Outputs;
using ArcAir.Logging;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;

namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Acts as the facade's connection delegate, passing itself to
    /// RegisterForSensorConnectionEvents so the facade calls SensorConnectionStateChanged.
    /// </summary>
    internal class CefSensorCommunication : CefObject, ISensorConnectionDelegate
    {
        // #########################################################################
        // Fields

        private readonly Arc.Common.Interfaces.ILoggingAdapter              m_Logger;
        /// <summary>
        /// Holds only one callback, so a second successful registration replaces the first.
        /// </summary>
        private          IJavascriptCallback                                m_ConnectionStateChangedHandler;
        /// <summary>
        /// Guards the callback field so that event delivery never runs against a callback that is
        /// being swapped or cleared.
        /// </summary>
        private readonly object                                             m_HandlerLock   = new object();


        // #########################################################################
        // Constructor

        public CefSensorCommunication(ChromiumWebBrowser browser, ICommunicationFacade communicationFacade)
            : base(browser, communicationFacade)
        {
            m_Logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        // #########################################################################
        // CEF Methods

        public int RegisterForConnectionEvents(IJavascriptCallback connectionStateChanged)
        {
            int error = (int)CommunicationError.OK;
            // A null callback returns this error without touching the stored handler or the
            // facade.
            if (connectionStateChanged == null)
                error = (int)CommunicationError.ConnectionStateChangedHandlerNotDefined;

            lock (m_HandlerLock)
            {
                if (error == (int)CommunicationError.OK)
                {
                    // The handler is assigned before the facade registration, so it stays assigned
                    // even when that registration fails and the error code is returned.
                    m_ConnectionStateChangedHandler = connectionStateChanged;
                    if (!CommunicationFacade.RegisterForSensorConnectionEvents(this))
                    {
                        m_Logger.Warning("RegisterForConnectionEvents failed! CefError: {Errorcode}", (int)CommunicationError.RegisterConnectionEventsFailed);
                        error = (int)CommunicationError.RegisterConnectionEventsFailed;
                    }
                }
            }

            return error;
        }

        public int UnregisterFromConnectionEvents()
        {
            int error;

            // The facade is unregistered first, and the handler is cleared only on success; a
            // failed unregister leaves the old callback in place.
            if (CommunicationFacade.UnregisterFromSensorConnectionEvents())
            {
                lock (m_HandlerLock)
                {
                    m_ConnectionStateChangedHandler = null;
                }
                error = (int)CommunicationError.OK;
            }
            else
            {
                error = (int)CommunicationError.UnregisterConnectionEventsFailed;
            }

            return error;
        }

        // #########################################################################
        // ISensorConnectionDelegate -> SensorConnectionStateChanged

        public void SensorConnectionStateChanged(SensorScanData sensor, ConnectionState connectionState)
        {
            // Serialization and logging run outside the lock, so only the callback invocation
            // holds it.
            string serializedEvent = JsonConvert.SerializeObject(new ConnectionStateChanged
            {
                Sensor   = sensor,
                NewState = connectionState
            });

            m_Logger.Debug("Connection State Changed Event raised with serialized event: {SerializedEvent}", serializedEvent);

            lock (m_HandlerLock)
            {
                if (m_ConnectionStateChangedHandler != null && !Browser.IsDisposed) // "!Browser.IsDisposed": Prevents exception when trying to execute JS on a disposing/disposed browser
                {
                    using (var response = m_ConnectionStateChangedHandler.ExecuteAsync(serializedEvent))
                    {
                        // Blocks the facade's calling thread until the JavaScript callback
                        // completes, while holding the lock, so registration and unregistration
                        // wait meanwhile.
                        response.Wait();

                        // A failed callback is only logged; the facade never sees the failure.
                        if (!response.Result.Success)
                            m_Logger.Warning("Connection State Changed Event execution failed : {ErrorMessage}", response.Result.Message);
                    }
                }
            }
        }

        //##########################################################################
        // ConnectSensorAsync

        public async Task<int> ConnectSensorAsync (string serializedSensor)
        {
            m_Logger.Debug("ConnectSensorAsync called with serialized sensor: " + serializedSensor);
            
            // Passes the method group, so recording starts only after deserialization succeeds.
            return await DeserializeSensorAndExecFuncAsync(serializedSensor, ConnectSensorWithRecordingAsync);
        }

        private async Task<int> ConnectSensorWithRecordingAsync(SensorScanData sensor)
        {
            // Start record before connecting to sensor because of inital
            // sensor communication (get register length) while connecting
            CefSensorRecorder.Instance.StartRecord(sensor);

            // The recording has already started, so it is not stopped here when the connection
            // attempt returns an error.
            return await CommunicationFacade.ConnectToSensor(sensor);
        }

        // #########################################################################
        // DisconnectSensorAsync

        public async Task<int> DisconnectSensorAsync (string serializedSensor)
        {
            m_Logger.Debug("DisconnectSensorAsync called with serialized sensor: " + serializedSensor);

            return await DeserializeSensorAndExecFuncAsync(serializedSensor, DisconnectSensorWithRecordingAsync);
        }

        private async Task<int> DisconnectSensorWithRecordingAsync(SensorScanData sensor)
        {
            // Recording stops before the disconnect, so traffic during the disconnect itself is
            // not recorded.
            CefSensorRecorder.Instance.StopRecord(sensor);

            return await CommunicationFacade.DisconnectFromSensor(sensor);
        }



        //##########################################################################
        // ReadFromSensorAsync

        public async Task<string> ReadFromSensorAsync(string serializedSensor, int regAddr, int length)
        {
            ReadResult output = new ReadResult();

            // A deserialization error skips the register read, but the result is still recorded
            // and returned with that error.
            int error = DeserializeSensor(serializedSensor, out SensorScanData sensor);
            // EncodedRegContent stays null unless both deserialization and the read return OK.
            output.EncodedRegContent = null;

            if(error == (int)CommunicationError.OK)
            {
                // The int arguments are cast to uint, so a negative address or length wraps to a
                // large unsigned value.
                var result = await CommunicationFacade.ReadRegister(sensor, (uint)regAddr, (uint)length);
                error = result.Item1;

                if(error == (int) CommunicationError.OK)
                    output.EncodedRegContent = EncodeByteArrayAsString(result.Item2);
            }

            output.Error = error;

            // Every read is recorded, including failed ones, with a null content in that case.
            CefSensorRecorder.Instance.RecordData(sensor, regAddr, output.EncodedRegContent, error, RecordDataType.Read);

            // Returns the serialized ReadResult carrying Error and EncodedRegContent; the method
            // never throws a result code to JavaScript.
            return JsonConvert.SerializeObject(output);
        }

        //##########################################################################
        // WriteToSensorAsync

        public async Task<int> WriteToSensorAsync(string serializedSensor, int regAddr, string encodedData)
        {
             // The payload is decoded before the sensor is deserialized, so decoding runs even
             // when the sensor string is invalid.
             var encodedDataArr = DecodeStringAsByteArray(encodedData);
            return await DeserializeSensorAndExecFuncAsync(serializedSensor, async (sensor) =>
            {
                var error = await CommunicationFacade.WriteRegister(sensor, (uint)regAddr, encodedDataArr);
                // Records the original encoded string rather than the decoded bytes, together with
                // the facade's error code.
                CefSensorRecorder.Instance.RecordData(sensor, regAddr, encodedData, error, RecordDataType.Write);
                return error;
            });
        }

        //##########################################################################
        // ReadRecordDataAsync

        public async Task<string> ReadRecordDataAsync(string serializedSensor)
        {
            // Unlike reads and writes, fetching record data is not itself recorded.
            int                   error         = DeserializeSensor(serializedSensor, out SensorScanData sensor);
            string                encRecordData = null;

            if(error == (int)CommunicationError.OK)
            {
                var result = await CommunicationFacade.ReadRecordData(sensor);
                error = result.Item1;

                if(error == (int)CommunicationError.OK)
                    encRecordData = EncodeByteArrayAsString(result.Item2);
            }

            // EncodedRecordData is null on any error, and the JSON is returned in the same shape
            // as ReadResult.
            var output = new RecordResult {
                EncodedRecordData = encRecordData,
                Error             = error
            };

            return JsonConvert.SerializeObject(output);
        }
    }
}
