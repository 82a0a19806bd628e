// The phone of the peripheral role, behind this stand-in of the WinRT Bluetooth API (not part of that API):
// a simulated phone app that finds the GATT service the PC advertises, subscribes to its notifications,
// writes to its characteristics and keeps what the PC notifies. Also the GATT server's side of it: the
// advertised services, subscriptions, write requests and the delivery of notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Simulation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.Simulation
{
    /// <summary>
    /// A phone app in the central role: Connect opens a session and subscribes to the notifying
    /// characteristics of an advertised service, Write sends a write request with response, Received
    /// keeps the notifications in order (Notified lets the phone answer one), Disconnect closes the
    /// session and unsubscribes.
    /// </summary>
    public class SimulatedPhone
    {
        private GattLocalService service;

        public SimulatedPhone(ulong address)
        {
            Address = address;
        }

        public ulong Address { get; }
        public GattSession Session { get; private set; }
        public List<byte[]> Received { get; } = new List<byte[]>();

        public event Action<byte[]> Notified;

        /// <summary>False when no started provider advertises the service.</summary>
        public bool Connect(Guid serviceUuid)
        {
            service = GattServiceProvider.AdvertisedService(serviceUuid);
            if (service == null)
            {
                return false;
            }

            Session = new GattSession(new BluetoothDeviceId(SimulatedBluetooth.DeviceIdOf(Address)));
            foreach (var characteristic in service.Characteristics.Where(c => (c.CharacteristicProperties & GattCharacteristicProperties.Notify) != 0))
            {
                characteristic.Subscribe(this);
            }
            return true;
        }

        /// <summary>True when the PC answered the write request.</summary>
        public bool Write(Guid characteristicUuid, byte[] data)
        {
            var characteristic = service?.Characteristics.FirstOrDefault(c => c.Uuid == characteristicUuid);
            return characteristic != null && Session.SessionStatus == GattSessionStatus.Active && characteristic.Write(Session, data);
        }

        public void Disconnect()
        {
            Session?.Dispose();
            foreach (var characteristic in service?.Characteristics ?? new List<GattLocalCharacteristic>())
            {
                characteristic.Unsubscribe(this);
            }
            service = null;
        }

        internal void Receive(byte[] data)
        {
            lock (Received)
            {
                Received.Add(data);
            }
            Notified?.Invoke(data);
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public sealed partial class GattServiceProvider
    {
        private static readonly List<GattServiceProvider> Advertising = new List<GattServiceProvider>();

        internal static GattLocalService AdvertisedService(Guid serviceUuid)
        {
            lock (Advertising)
            {
                return Advertising.FirstOrDefault(p => p.Service.Uuid == serviceUuid)?.Service;
            }
        }

        private void Advertise(bool started)
        {
            lock (Advertising)
            {
                Advertising.Remove(this);
                if (started)
                {
                    Advertising.Add(this);
                }
            }
        }
    }

    public sealed partial class GattLocalCharacteristic
    {
        private readonly Dictionary<GattSubscribedClient, SimulatedPhone> _phones = new Dictionary<GattSubscribedClient, SimulatedPhone>();

        internal void Subscribe(SimulatedPhone phone)
        {
            lock (_subscribedClients)
            {
                var client = new GattSubscribedClient(phone.Session);
                _subscribedClients.Add(client);
                _phones.Add(client, phone);
            }
            SubscribedClientsChanged?.Invoke(this, null);
        }

        internal void Unsubscribe(SimulatedPhone phone)
        {
            lock (_subscribedClients)
            {
                var client = _phones.FirstOrDefault(p => p.Value == phone).Key;
                if (client == null)
                {
                    return;
                }
                _subscribedClients.Remove(client);
                _phones.Remove(client);
            }
            SubscribedClientsChanged?.Invoke(this, null);
        }

        /// <summary>Raises WriteRequested; the handlers of this stand-in complete before it returns.</summary>
        internal bool Write(GattSession session, byte[] data)
        {
            var request = new GattWriteRequest(data.AsBuffer(), GattWriteOption.WriteWithResponse);
            WriteRequested?.Invoke(this, new GattWriteRequestedEventArgs(session, request));
            return request.Responded;
        }

        /// <summary>The value reaches each subscribed phone whose session is active.</summary>
        private void Deliver(IBuffer value)
        {
            List<SimulatedPhone> phones;
            lock (_subscribedClients)
            {
                phones = _phones.Where(p => p.Key.Session.SessionStatus == GattSessionStatus.Active).Select(p => p.Value).ToList();
            }
            foreach (var phone in phones)
            {
                phone.Receive(ByteBuffer.BytesOf(value));
            }
        }
    }
}
