using System.Threading;
using System.Threading.Tasks;
using Arc.Communication.Uwp.Extension;

namespace Arc.Communication.Uwp.Ble;

public abstract partial class QuasavelDevice
{
    /// <summary>
    /// Connects within the SDK time-out; a connect that does not finish in time is dropped and gives the
    /// time-out code.
    /// </summary>
    public async Task<int> Connect(bool withNotification = true)
    {
        CleanupConnectCancellationToken();
        _connectCancellationTokenSource = new CancellationTokenSource();
        try
        {
            var result = await ConnectInternal(withNotification).WithTimeout(GetTimeoutSdk(), _connectCancellationTokenSource.Token);
            if (result == null)
            {
                Logger.Error($"Connecting to rf_{RfAddress} timed out");
                Disconnect();
                return GetConnectTimeoutErrorCode(withNotification);
            }

            return result.Value;
        }
        finally
        {
            CleanupConnectCancellationToken();
        }
    }

    /// <summary>
    /// Closes the GATT session and the device. The device's last status change (disconnected) is still
    /// handled before its handler is removed.
    /// </summary>
    private void DisposeGattSession()
    {
        if (CurrentGattSession != null)
        {
            CurrentGattSession.SessionStatusChanged -= GattSession_SessionStatusChanged;
            CurrentGattSession.Dispose();
            CurrentGattSession = null;
        }

        var device = BluetoothLeDevice;
        if (device != null)
        {
            BluetoothLeDevice = null;
            device.Dispose();
            device.ConnectionStatusChanged -= BluetoothLeDevice_ConnectionStatusChanged;
        }
    }
}
