/*
 * Abstract base that wraps a UWP BluetoothLEDevice found by its 64-bit RF address. Connecting
 * first looks up the device and, in notification mode, subscribes to its connection-status events,
 * which are logged and passed to the overridable OnConnectionStatusChanged hook. In the other mode
 * it opens a GattSession that keeps the link alive. In both modes it then returns whatever the
 * overridable GetServicesCharacteristics yields. The connect timeout depends on the fast-connect
 * flag and on how recent the advertising data from the subclass's GetScanData is.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using Arc.Common.Helpers;
using Arc.Communication.Common;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.Uwp.Extension;
using Arc.Communication.Uwp.Interface;
using Arc.Communication.Uwp.Watchers;
using Arc.Common.Interfaces;

namespace Arc.Communication.Uwp.Ble;

public abstract partial class QuasavelDevice : IQuasavelDevice
{
    public ulong RfAddress { get; set; }
    /// <summary>
    /// GetTimeoutSdk always recomputes this before reading it, so the initial true matters only to
    /// code that reads it earlier.
    /// </summary>
    private bool _isAdvDataFresh = true;
    public EventHandler<NotificationEventArgs>? Notify { get; set; }
    protected readonly ILoggingAdapter Logger;

    protected GattSession? CurrentGattSession;
    protected BluetoothLEDevice? BluetoothLeDevice;

    private CancellationTokenSource? _connectCancellationTokenSource;
    private bool _isEnableFastConnectTimeout;


    protected QuasavelDevice(ulong rfAddress, ILoggingFactory loggingFactory)
    {
        RfAddress = rfAddress;
        Logger = loggingFactory.GetLoggingAdapter(GetType());
    }

    public abstract UwpSensorScanData GetScanData();

    public virtual bool IsConnected()
    {
        // False both when no device has been fetched yet and when the fetched device reports any
        // status other than Connected.
        return BluetoothLeDevice is {
            ConnectionStatus: BluetoothConnectionStatus.Connected
        };
    }

    private static int GetConnectTimeoutErrorCode(bool withNotification)
    {
        // The connection mode selects which fixed code is returned; the numbers are passed through
        // unchanged.
        return withNotification ? -75 : -85;
    }

    private async Task<int> ConnectInternal(bool withNotification)
    {
        // A nonzero lookup code returns at once, so no GATT session is opened and no service
        // discovery runs.
        var errorCode = await TryToConnectDevice(withNotification);
        if (errorCode != 0)
        {
            return errorCode;
        }

        // Open a GATT session only when connecting without notification.
        if (!withNotification)
        {
            await OpenGattSession(true);
        }

        // Service discovery's result becomes the connect result; the base implementation gives 0.
        return await GetServicesCharacteristics();
    }

    private long GetTimeoutSdk()
    {
        UpdateAdvDataFreshnessState();
        // Example: with fast-connect enabled and the last advertisement 7000 ms old, the data is
        // stale and the timeout is 12000; with data 3000 ms old or fast-connect disabled it is
        // 18000.
        return _isEnableFastConnectTimeout && !_isAdvDataFresh ? 12000 : 18000;
    }

    private void CleanupConnectCancellationToken()
    {
        if (_connectCancellationTokenSource != null)
        {
            // Cancel comes before Dispose so anything waiting on the token sees the cancellation,
            // and clearing the field makes a second call do nothing.
            _connectCancellationTokenSource.Cancel();
            _connectCancellationTokenSource.Dispose();
            _connectCancellationTokenSource = null;
        }
    }

    public virtual int Disconnect()
    {
        DisposeGattSession();
        Logger.Information("Disposing all GATT services");
        // The base always reports 0 here.
        return 0;
    }

    [SuppressMessage("Major Bug", "S2589:Boolean expressions should not be gratuitous", Justification = "<Pending>")]
    public void SetEnableFastConnectTimeout(bool enabled)
    {
        _isEnableFastConnectTimeout = enabled;
    }

    private async Task<int> TryToConnectDevice(bool withNotification)
    {
        try
        {
            Logger.Debug($"Attempting to connect to rf_{RfAddress}");
            // FromBluetoothAddressAsync yields null when no device matches the address, and that
            // case is mapped to 106 below.
            BluetoothLeDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(RfAddress);
            if (BluetoothLeDevice == null)
            {
                Logger.Error($"Failed to connect to rf_{RfAddress}");
                return 106;
            }

            if (withNotification)
            {
                // The handler is attached to the newly fetched device object on each
                // notification-mode attempt.
                BluetoothLeDevice.ConnectionStatusChanged += BluetoothLeDevice_ConnectionStatusChanged;
            }

            Logger.Information(
                $"Connected to BluetoothLeDevice: {Convert.ToBase64String(Helper.ULongToByteArray(RfAddress))}, BluetoothAddress: {BluetoothLeDevice.BluetoothAddress.ToString("X12")}");
        }
        catch (Exception e) when (e.HResult == -2147020577)
        {
            Logger.Error(e, "Some of the AdvertisementBytes is null");
            return 102;
        }

        return 0;
    }

    protected virtual void OnConnectionStatusChanged(BluetoothLEDevice sender)
    {
    }

    protected virtual async Task<int> GetServicesCharacteristics()
    {
        // Default for devices that need no service discovery; subclasses override it to return
        // their own code.
        return await Task.Run(() => 0);
    }

    private async Task OpenGattSession(bool maintainConnection)
    {
        // With no device or device id, it returns without touching CurrentGattSession.
        if (BluetoothLeDevice?.BluetoothDeviceId == null)
        {
            return;
        }

        CurrentGattSession = await GattSession.FromDeviceIdAsync(BluetoothLeDevice.BluetoothDeviceId);

        if (CurrentGattSession != null)
        {
            // ConnectInternal passes true, so the session asks the system to keep the link up.
            CurrentGattSession.MaintainConnection = maintainConnection;
            CurrentGattSession.SessionStatusChanged += GattSession_SessionStatusChanged;

            return;
        }

        Logger.Information($"Failed OpenGattSession: {BluetoothLeDevice?.DeviceId}");
    }

    private void GattSession_SessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs args)
    {
        Logger.Information($"GattSession_SessionStatusChanged: {sender?.DeviceId.Id}, Status: {args?.Status}");
    }

    private void BluetoothLeDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
    {
        Logger.Debug($"BluetoothLEDevice_ConnectionStatusChanged: {sender.BluetoothAddress.ToString("X12")}, " +
                    $"Base64BluetoothAddress: {Convert.ToBase64String(Helper.ULongToByteArray(sender.BluetoothAddress))}, " +
                    $"BluetoothDeviceID: {sender.DeviceId}");
        OnConnectionStatusChanged(sender);
    }

    private void UpdateAdvDataFreshnessState()
    {
        // Example: TickCount 20000 and last advertisement at 16000 give 4000, which is below 5000,
        // so the data is fresh.
        _isAdvDataFresh = Environment.TickCount - GetScanData().LastAdvertisingDataReceivedTimestamp < 5000;
    }
}
