namespace Arc.Communication.Common.Enums
{
    /// <summary>
    ///     Enumeration of ARC-related supported communication types by PC, Tablets and Smartphones.
    /// </summary>
    public enum CommunicationType
    {
        /// <summary>
        ///     The Bluetooth communication type to search for sensors.
        /// </summary>
        Bluetooth = 0x01,

        /// <summary>
        ///     The ZigBee communication type to search for sensors.
        /// </summary>
        Zigbee = 0x02,

        /// <summary>
        ///     The 1st wire communication type to search for sensors.
        /// </summary>
        Wired1 = 0x03,

        /// <summary>
        ///     The 2nd wire communication type to search for sensors.
        /// </summary>
        Wired2 = 0x04,

        /// <summary>
        ///     The 3rd wire communication type to search for sensors.
        /// </summary>
        Wired3 = 0x05,

        /// <summary>
        ///     The 4th wire communication type to search for sensors.
        /// </summary>
        Wired4 = 0x06,

        /// <summary>
        ///     The 5th wire communication type to search for sensors.
        /// </summary>
        Wired5 = 0x07,

        /// <summary>
        ///     The 6th wire communication type to search for sensors.
        /// </summary>
        Wired6 = 0x08,

        /// <summary>
        /// The BluetoothPeripheral communication type is used to receive mainly BtlePes but in the future can also be used to retrieve sensors with the 'Device Name' service notificationv
        /// </summary>
        BluetoothPeripheral = 0x09,

        Rs485_Sagittarius = 0x0A,

        Radio = 0x0B,

        Ble_Central = Bluetooth,

        Rs485_ArtemisIIPro = Wired1,

        Rs485_Lyra = Wired2,

        Rs485_Virgo = Wired3,

        Rs485_FatTitans = Wired4,

        Rs485_P2mKit = Wired5,

        Rs485_TsiRtcKit = Wired6,
    }
}
