// Stand-in for WinRT's Windows.Devices.Bluetooth: one simulated default adapter.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        private BluetoothAdapter(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        public static IAsyncOperation<BluetoothAdapter> GetDefaultAsync()
        {
            return new AsyncOperation<BluetoothAdapter>(Task.FromResult(new BluetoothAdapter("SimulatedBluetoothAdapter")));
        }
    }
}
