/*
 * Keeps one process-wide Bluetooth adapter, fetched lazily and cached in a static field guarded by
 * a single lock. GetAdapter fills the cache on first use, ReleaseAdapter empties it, and
 * ReinitializeAdapter does both with a pause between so later callers get a freshly fetched
 * adapter.
 */
using Arc.Common.Interfaces;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;

namespace Arc.Communication.Uwp.Ble
{
    public class BluetoothInstance
    {
        private static readonly object _lock = new object();
        private static BluetoothAdapter _bluetoothAdapter;

        private BluetoothInstance()
        {
        }

        public static void ReleaseAdapter()
        {
            lock (_lock)
            {
                _bluetoothAdapter = null;
            }
        }


        public static async Task ReinitializeAdapter(ILoggingFactory loggingFactory)
        {
            ReleaseAdapter();
            await Task.Delay(1000);
            // The refetched adapter is discarded here; callers pick it up from the cache through
            // GetAdapter.
            GetAdapter(loggingFactory);
        }

        public static BluetoothAdapter GetAdapter(ILoggingFactory loggingFactory)
        {
            lock (_lock)
            {
                if (_bluetoothAdapter != null)
                {
                    return _bluetoothAdapter;
                }
                var logger = loggingFactory.GetLoggingAdapter(MethodBase.GetCurrentMethod()?.DeclaringType);
                try
                {
                    // Blocks on the async lookup while holding the lock, so concurrent callers
                    // wait for this result instead of fetching twice.
                    _bluetoothAdapter = BluetoothAdapter.GetDefaultAsync().AsTask().GetAwaiter().GetResult();
                    logger?.Information("Bluetooth adapter is: " + _bluetoothAdapter?.DeviceId);
                }
                catch (Exception e)
                {
                    logger?.Error(e, "Bluetooth adapter failed to obtain");
                    // On failure the cache stays empty, so the next GetAdapter call retries the
                    // lookup.
                    _bluetoothAdapter = null;
                }
                return _bluetoothAdapter;
            }
        }
    }
}
