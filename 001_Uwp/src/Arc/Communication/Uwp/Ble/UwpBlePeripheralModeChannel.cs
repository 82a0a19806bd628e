/*
 * Runs this side of a BLE link as a GATT peripheral. StartMobileScan builds a service with a
 * writable input characteristic and a notifying output characteristic, then starts advertising it,
 * waiting at most five seconds. Writes from the mobile arrive in GattWriteRequested, are padded to
 * at least 20 bytes and queued in a TransferProvider, from which ReadFromMobile takes them.
 * WriteToMobileAsync sends a 20-byte frame by notification and, when a reply is expected, waits
 * for the next incoming write. Subscription and advertisement events track one GattSession and
 * raise connection-state notifications; thisLock guards session and transfer state, while
 * startLock and a generation counter let a timed-out start abandon its setup.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Arc.Communication.Uwp.Ble
{
    using Arc.Communication.Uwp.PeripheralMode;
    using System.Runtime.InteropServices.WindowsRuntime;
    using Windows.Devices.Bluetooth;
    using Windows.Devices.Bluetooth.GenericAttributeProfile;
    using Windows.Foundation;
    using Windows.Storage.Streams;

    public partial class UwpBlePeripheralModeChannel : IBlePeripheralModeChannel, ICommunicationChannelNotifications
    {
        #region Const private members
        private readonly int CodeId = 71082309;
        #endregion

        #region private members
        /// <summary>
        /// Backing delegate for the Notify event. Handlers are invoked from the Bluetooth event
        /// callbacks while thisLock is held.
        /// </summary>
        private EventHandler<NotificationEventArgs> notify;
        /// <summary>
        /// Guards gattSession, operationNotComplete and the TransferProvider calls, so the write
        /// handler, the read path and the subscription callbacks see consistent state.
        /// </summary>
        private readonly object thisLock = new object();
        /// <summary>
        /// Guards startGeneration, the storing of gattServiceProvider and the call that starts
        /// advertising, so a start that has timed out cannot publish its provider or advertise
        /// afterwards.
        /// </summary>
        private readonly object startLock = new object();
        /// <summary>
        /// Bumped when a start times out. StartMobileScanAsync keeps the value it saw on entry and
        /// stops at its next check if the two differ.
        /// </summary>
        private int startGeneration;
        private readonly ILoggingAdapter logger;
        private readonly ILoggingFactory loggingFactory;
        /// <summary>
        /// Replaced with a fresh unsignalled event on every WriteToMobileAsync, and set in the
        /// finally of GattWriteRequested once an incoming write has been handled.
        /// </summary>
        private ManualResetEvent waitForDataAskedToBeDisposed = new ManualResetEvent(false);
        private readonly TransferProvider transferProvider;
        private GattServiceProviderAdvertisingParameters parameters;
        private BluetoothAdapter bluetoothAdapter;
        /// <summary>
        /// Session of the connected mobile, or null when none. Set and cleared only by the
        /// subscription and advertisement callbacks; WriteToMobileAsync returns 20 while it is
        /// null.
        /// </summary>
        private GattSession gattSession;
        /// <summary>
        /// Holds the negation of TransferProvider.NewCommandReceived for the last outgoing command.
        /// While true, GattWriteRequested drops incoming writes before reading them.
        /// </summary>
        private bool operationNotComplete = false;
        private GattLocalCharacteristic inputCharacteristic;
        private GattServiceProvider gattServiceProvider;
        private GattLocalCharacteristic outputCharacteristic;
        private readonly IMobileCommunicationTimeOuts timeOuts;
        #endregion

        #region private methods
        /// <summary>
        /// Service identifier that the provider is created and advertised under. The mobile writes
        /// to INPUT_UUID, and this side notifies it through OUTPUT_UUID.
        /// </summary>
        private static readonly Guid SERVICE_UUID = Guid.Parse("1ebe1e9e-2496-474b-85ee-4f8a164b9a97");
        private static readonly Guid INPUT_UUID = Guid.Parse("75d7cf03-75ce-42ee-8491-ad0811ad665c");
        private static readonly Guid OUTPUT_UUID = Guid.Parse("c586bc25-e3df-471a-8c7e-bfc64d310a12");

        /// <summary>
        /// Creates the logger for the runtime type and a TransferProvider that shares the same
        /// timeouts and logging factory. No Bluetooth object is touched until StartMobileScan.
        /// </summary>
        public UwpBlePeripheralModeChannel(IMobileCommunicationTimeOuts mobileCommunicationTimeOuts, ILoggingFactory loggingFactory)
        {
            this.loggingFactory = loggingFactory;
            this.logger = this.loggingFactory.GetLoggingAdapter(GetType());

            this.timeOuts = mobileCommunicationTimeOuts;

            this.transferProvider = new TransferProvider(this.timeOuts, this.loggingFactory);
        }

        #endregion

        #region ICommunicationChannelNotifications
        /// <summary>
        /// Custom accessors that change the delegate without a lock. Each pass combines or removes
        /// the handler against a snapshot, and CompareExchange publishes the result only if notify
        /// still holds that snapshot; otherwise the loop retries with the value another thread
        /// stored.
        /// </summary>
        public event EventHandler<NotificationEventArgs> Notify
        {
            add
            {
                EventHandler<NotificationEventArgs> eventHandler;
                EventHandler<NotificationEventArgs> comparand = notify;
                EventHandler<NotificationEventArgs> updated;
                do
                {
                    eventHandler = comparand;
                    updated = (EventHandler<NotificationEventArgs>)Delegate.Combine(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref notify, updated, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                EventHandler<NotificationEventArgs> eventHandler;
                EventHandler<NotificationEventArgs> comparand = notify;
                EventHandler<NotificationEventArgs> updated;
                do
                {
                    eventHandler = comparand;
                    updated = (EventHandler<NotificationEventArgs>)Delegate.Remove(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref notify, updated, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }
        #endregion

        #region IMobileProviderInterface
        /// <summary>
        /// Returns 101 if a provider already exists, 120 if there is no Bluetooth adapter, 1159 if
        /// the adapter cannot act as a peripheral, and 118 if the setup throws or fails. Otherwise
        /// it returns the code from StartMobileScanAsync.
        /// </summary>
        public int StartMobileScan(string deviceName)
        {
            lock (thisLock)
            {
                logger.Debug("StartMobileScan");

                if (gattServiceProvider != null)
                {
                    return 101;
                }

                bluetoothAdapter = BluetoothInstance.GetAdapter(loggingFactory);
                if (bluetoothAdapter == null)
                {
                    return 120;
                }

                if (!bluetoothAdapter.IsPeripheralRoleSupported)
                {
                    return 1159;
                }

                if (gattServiceProvider != null)
                {
                    return 101;
                }

                var result = 118;

                Task<int> createGattServerTask;
                bool waitCreateGattSucceeded;
                try
                {
                    // Blocks the caller for up to 5000 ms while still holding thisLock. If the
                    // task faulted, Wait throws, and the catch below returns 118.
                    createGattServerTask = StartMobileScanAsync();
                    waitCreateGattSucceeded = createGattServerTask.Wait(5000);

                    logger.Information($"Device address: {bluetoothAdapter.BluetoothAddress:X}");
                }
                catch (Exception ex)
                {
                    logger.Error($"StartMobileScan error", ex);
                    return result;
                }

                if (waitCreateGattSucceeded)
                {
                    result = createGattServerTask.GetAwaiter().GetResult();
                }
                else
                {
                    // On timeout the generation is bumped first, so the still-running
                    // StartMobileScanAsync sees the change at its next check and returns 118
                    // instead of storing a provider or advertising. The method then returns the
                    // default 118.
                    lock (startLock)
                    {
                        startGeneration++;
                    }

                    StopMobileScan();
                }

                logger.Debug("StartMobileScan - exitCodeMethod", result);

                return result;
            }
        }

        /// <summary>
        /// Runs the blocking ReadFromMobile on the thread pool, so the caller is not held up while
        /// TransferProvider waits for data.
        /// </summary>
        public async Task<Tuple<int, byte[]>> ReadFromMobileAsync()
        {
            return await Task.Run(() => ReadFromMobile());
        }

        /// <summary>
        /// Returns 115 for a null or empty buffer or on any exception, 20 when no session exists or
        /// a notification fails, and otherwise NO_ERROR or the result of WaitForDataAsked when a
        /// callback is expected.
        /// </summary>
        public async Task<int> WriteToMobileAsync(byte[] data, bool expectedCallback)
        {
            if (data == null || data.Length == 0)
            {
                logger.Debug(MethodBase.GetCurrentMethod()?.Name + " return 115-Access denied. Buffer null or empty");
                return 115;
            }

            int status;
            try
            {
                // Every notification carries a fixed 20-byte frame. A shorter payload keeps zeros
                // in the remaining bytes; for example, 3 data bytes go out followed by 17 zeros.
                var localData = new byte[20];

                for (var i = 0; i < data.Length; ++i)
                {
                    localData[i] = data[i];
                }

                DataWriter datawriter;
                lock (thisLock)
                {
                    if (gattSession == null)
                    {
                        return 20;
                    }

                    datawriter = new DataWriter();
                    datawriter.WriteBytes(localData);

                    // A new event is created before the frame is sent, so the set done by the next
                    // incoming write applies to this command rather than to an earlier one.
                    waitForDataAskedToBeDisposed = new ManualResetEvent(false);

                    logger.Debug($"Sending Data with WriteWithResponse : {expectedCallback}");

                    // The original, unpadded payload is registered with TransferProvider. If it
                    // does not accept the command, incoming writes are ignored until a later
                    // command is accepted.
                    operationNotComplete = !transferProvider.NewCommandReceived(data, expectedCallback);
                }

                if (logger.IsMobileConnectionEnhancedLoggingEnabled())
                {
                    ByteListLogger.LogByteList(logger, "WriteToMobile", new List<byte>(localData));
                }

                // Sends to the subscribed clients and yields one result per client. Any result
                // other than Success makes the whole write return 20.
                var result = await outputCharacteristic.NotifyValueAsync(datawriter.DetachBuffer());

                if (result == null)
                {
                    return 20;
                }

                status = result.Any(r => r.Status != GattCommunicationStatus.Success) ? 20 : NO_ERROR;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "WriteToMobile - Error");
                return 115;
            }

            if (status != NO_ERROR)
            {
                return status;
            }

            // When a reply is expected, the wait runs on the thread pool after the notification
            // has succeeded.
            return await Task.Run(() =>
                                  {
                                      return expectedCallback ? WaitForDataAsked() :
                                                                NO_ERROR;
                                  });
        }

        #endregion

        #region internal Methods

        /// <summary>
        /// Reads the generation without a lock and checks it again under startLock before storing
        /// the provider and before advertising. Each failure path calls StopMobileScan and returns
        /// 118.
        /// </summary>
        private async Task<int> StartMobileScanAsync()
        {
            var generation = startGeneration;

            // Create the GATT service provider.
            var serviceResult = await GattServiceProvider.CreateAsync(SERVICE_UUID);
            if (serviceResult.Error != BluetoothError.Success)
            {
                logger.Error("Can't create Service GattServiceProvider");
                StopMobileScan();
                return 118;
            }

            lock (startLock)
            {
                if (generation != startGeneration)
                {
                    return 118;
                }

                gattServiceProvider = serviceResult.ServiceProvider;
            }

            logger.Debug($"Service GattServiceProvider {SERVICE_UUID} created");

            // Create parameters for the characteristic : the UserDescription and the buffer used in case of read value.
            var characteristicInputParameters = new GattLocalCharacteristicParameters()
            {
                CharacteristicProperties = GattCharacteristicProperties.Write,
                WriteProtectionLevel = GattProtectionLevel.Plain,
                UserDescription = "Input Buffer"
            };

            // Create the characteristic
            var characteristicInputResult = await gattServiceProvider.Service.CreateCharacteristicAsync(INPUT_UUID, characteristicInputParameters);

            if (characteristicInputResult.Error != BluetoothError.Success)
            {
                logger.Error("Can't create GattCharacteristic ", INPUT_UUID);
                StopMobileScan();
                return 118;
            }

            inputCharacteristic = characteristicInputResult.Characteristic;

            // Hooked before advertising starts, so no write from a connecting mobile can arrive
            // before the handler is attached.
            inputCharacteristic.WriteRequested += GattWriteRequested;
            logger.Debug($"GattCharacteristic {INPUT_UUID} created");

            // Create parameters for the characteristic : the UserDescription and the buffer used in case of read value.
            var characteristicOutputParameters = new GattLocalCharacteristicParameters()
            {
                CharacteristicProperties = GattCharacteristicProperties.Notify,
                WriteProtectionLevel = GattProtectionLevel.Plain,
                UserDescription = "Output Buffer"
            };

            var characteristicOutputResult = await gattServiceProvider.Service.CreateCharacteristicAsync(OUTPUT_UUID, characteristicOutputParameters);

            if (characteristicOutputResult.Error != BluetoothError.Success)
            {
                logger.Error("Can't create GattCharacteristic ", OUTPUT_UUID);
                StopMobileScan();
                return 118;
            }

            outputCharacteristic = characteristicOutputResult.Characteristic;
            outputCharacteristic.SubscribedClientsChanged += GattSubscribedClientsChanged;
            logger.Debug($"GattCharacteristic {OUTPUT_UUID} created ");

            // Now start the BLE Peripheral....
            var serviceData = new byte[] { 0x01, 0, 0, 0, 0, 0, 0, 0 };
            parameters = new GattServiceProviderAdvertisingParameters()
            {
                IsConnectable = true,
                IsDiscoverable = true,
                ServiceData = serviceData.AsBuffer()
            };

            serviceResult.ServiceProvider.AdvertisementStatusChanged += GattServiceProviderAdvertisementStatusChanged;

            lock (startLock)
            {
                if (generation != startGeneration)
                {
                    return 118;
                }

                serviceResult.ServiceProvider.StartAdvertising(parameters);
            }
            logger.Debug("GattServiceProvider started.");
            logger.Information("Mobile scan started");
            return NO_ERROR;
        }

        /// <summary>
        /// An async void event handler, so every exception must be caught here. An exception logs
        /// and calls StopMobileScan.
        /// </summary>
        private async void GattWriteRequested(GattLocalCharacteristic gattCharacteristic, GattWriteRequestedEventArgs gattWriteEvent)
        {
            logger.Debug($"+GattWriteRequested GattCharacteristic {INPUT_UUID}");

            lock (thisLock)
            {
                // This early return happens before the try, so the finally does not run and
                // waitForDataAskedToBeDisposed is left unsignalled for a dropped write.
                if (operationNotComplete)
                {
                    return;
                }
            }

            try
            {
                // The deferral keeps the write request open across the await, until the data has
                // been queued and answered.
                using (gattWriteEvent.GetDeferral())
                {
                    var request = await gattWriteEvent.GetRequestAsync();

                    lock (thisLock)
                    {
                        if (request == null)
                        {
                            logger.Debug("GattWriteRequested request is null");
                            return;
                        }

                        var dataReader = DataReader.FromBuffer(request.Value);
                        var receivedData = new byte[request.Value.Length];
                        dataReader.ReadBytes(receivedData);

                        var data = new List<byte>(receivedData);

                        // Short writes are padded with zeros to 20 bytes; for example, a 5-byte
                        // write gains 15 zero bytes. Writes of 20 bytes or more are queued
                        // unchanged.
                        if (data.Count < 20)
                        {
                            var missingByte = 20 - data.Count;

                            for (var i = 0; i < missingByte; ++i)
                            {
                                data.Add(0x00);
                            }
                        }

                        transferProvider.AddNewData(data);

                        if (logger.IsMobileConnectionEnhancedLoggingEnabled())
                        {
                            ByteListLogger.LogByteList(logger, "GattCharacteristicWriteRequested", data);
                        }

                        // Only WriteWithResponse expects an acknowledgement. A
                        // WriteWithoutResponse request is queued without one.
                        if (request.Option == GattWriteOption.WriteWithResponse)
                        {
                            request.Respond();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GattWriteRequested error");
                StopMobileScan();
            }
            finally
            {
                // Runs whether the request was null, queued or failed, so a WriteToMobileAsync
                // waiting for a callback is released in all of those cases.
                waitForDataAskedToBeDisposed.Set();
            }

            logger.Debug($"-GattWriteRequested GattCharacteristic {INPUT_UUID}");
        }

        /// <summary>
        /// Tracks at most one session. When the last subscriber leaves, the session is dropped and
        /// NoConnectionExisting is raised. With no session, the first client whose session is
        /// Active is adopted and Connexion is raised. If there is none, including when the list is
        /// empty, PreviousConnectionLost is raised instead.
        /// </summary>
        private void GattSubscribedClientsChanged(GattLocalCharacteristic gattCharacteristic, object o)
        {
            lock (thisLock)
            {
                if (gattCharacteristic == null || gattCharacteristic.SubscribedClients == null)
                {
                    return;
                }

                // The last client unsubscribed ?
                if (gattCharacteristic.SubscribedClients.Count == 0 && gattSession != null)
                {
                    gattSession = null;
                    notify?.Invoke(this, new MobileConnectionStateChangedEventArgs(ConnectionState.NoConnectionExisting));
                    return;
                }

                // No session yet, take it from the first client with an active session.
                if (gattSession == null)
                {
                    // Find a client with an active session
                    foreach (var subscribedClient in gattCharacteristic.SubscribedClients)
                    {
                        if (subscribedClient.Session.SessionStatus != GattSessionStatus.Active)
                        {
                            continue;
                        }

                        gattSession = subscribedClient.Session;
                        break;
                    }

                    if (gattSession == null)
                    {
                        notify?.Invoke(this, new MobileConnectionStateChangedEventArgs(ConnectionState.PreviousConnectionLost));
                        return;
                    }

                    notify?.Invoke(this, new MobileConnectionStateChangedEventArgs(ConnectionState.Connexion));
                }
                else
                {
                    // The session exist, search it.
                    foreach (var subscribedClient in gattCharacteristic.SubscribedClients)
                    {
                        if (subscribedClient.Session == null || string.CompareOrdinal(subscribedClient.Session.DeviceId.Id, gattSession.DeviceId.Id) != 0)
                        {
                            continue;
                        }

                        if (subscribedClient.Session.SessionStatus == GattSessionStatus.Closed)
                        {
                            gattSession = null;
                            notify?.Invoke(this, new MobileConnectionStateChangedEventArgs(ConnectionState.NoConnectionExisting));
                        }

                        break;
                    }
                }
            }

            logger.Information("GattCharacteristic " + OUTPUT_UUID + " client subscription changed. New client in session ? : " );
        }

        private void GattServiceProviderAdvertisementStatusChanged(GattServiceProvider sender, GattServiceProviderAdvertisementStatusChangedEventArgs args)
        {
            logger.Debug("\n+GattServiceProviderAdvertisementStatusChanged");

            logger.Debug("Advertisement Status : " + args.Status.ToString());

            lock (thisLock)
            {
                // Any status other than Started ends the link. NoConnectionExisting is raised only
                // if a session was actually held.
                if (args.Status != GattServiceProviderAdvertisementStatus.Started && gattSession != null)
                {
                    gattSession = null;
                    notify?.Invoke(this, new MobileConnectionStateChangedEventArgs(ConnectionState.NoConnectionExisting));
                }
            }

            logger.Debug("-GattServiceProviderAdvertisementStatusChanged\n");
        }

        private Tuple<int, byte[]> ReadFromMobile()
        {
            try
            {
                // Blocks inside TransferProvider outside thisLock, so GattWriteRequested can still
                // take the lock and queue data while this read waits.
                transferProvider.WaitForNextData();

                lock (thisLock)
                {
                    var data = transferProvider.GetNextData();

                    // Null or empty data is reported as 20 with a null buffer, the same result as
                    // an exception.
                    if (data == null || data.Length == 0)
                    {
                        logger.Warning("ReadFromMobile return 20-Device not Connected. Buffer null or empty");
                        return new Tuple<int, byte[]>(20, null);
                    }

                    if (logger.IsMobileConnectionEnhancedLoggingEnabled())
                    {
                        ByteListLogger.LogByteList(logger, "ReadFromMobile", new List<byte>(data));
                    }

                    return new Tuple<int, byte[]>(NO_ERROR, data);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ReadFromMobile return 20-Device not Connected. Buffer null or empty");
                return new Tuple<int, byte[]>(20, null);
            }
        }

        #endregion
    }
}
