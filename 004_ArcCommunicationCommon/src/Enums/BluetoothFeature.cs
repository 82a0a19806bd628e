namespace Arc.Communication.Common.Enums
{
    /// <summary>
    ///     The Bluetooth feature allows to configure and read the supported features by the connected Bluetooth dongle.
    /// </summary>
    public enum BluetoothFeature
    {
        /// <summary>
        ///    No encryption supported by Bluetooth dongle.
        /// </summary>
        EncryptionNone = 0,

        /// <summary>
        ///     The encryption bluetooth 4.0 feature allows to connect to devices connected to bluetooth dongle with encryption based on BLE 4.0.
        /// </summary>
        EncryptionBle40 = 40,

        /// <summary>
        /// The encryption bluetooth 5.0 feature allows to connect to devices connected to bluetooth dongle with encryption based on BLE 5.0.
        /// </summary>
        EncryptionBle50 = 50,

        SensorDetection,

        DatalogDownload,

        GasCalibration,

        EncryptedArcWi = EncryptionBle40,

        EncryptedArcWi3G = EncryptionBle50,

        Unencrypted = EncryptionNone
    }
}
