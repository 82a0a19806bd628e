namespace Arc.Communication.Common.Enums
{
    public static class CommunicationTypeHelper
    {
        /// <summary>
        /// Everything except Bluetooth, BluetoothPeripheral and Zigbee counts as wired, including any newly added type.
        /// </summary>
        public static bool IsWiredCommunicationType(CommunicationType type)
        {
            return (type != CommunicationType.Bluetooth) && (type != CommunicationType.BluetoothPeripheral) && (type != CommunicationType.Zigbee);
        }
    }
}
