namespace Arc.Communication.Uwp.Ble
{
    /// <summary>
    /// The GATT service and characteristics of the BLE sensors. The values the sensors really use are not in
    /// the repo; these were chosen once here, and the simulated sensors of the tests use them.
    /// </summary>
    public static class Constants
    {
        public const string BleSensorService = "5a1e0001-7c3b-4f6e-9d2a-3b8e6c4f1a20";
        public const string BleSensorNotifySendCharacteristic = "5a1e0002-7c3b-4f6e-9d2a-3b8e6c4f1a20";
        public const string BleSensorNotifyReceiveCharacteristic = "5a1e0003-7c3b-4f6e-9d2a-3b8e6c4f1a20";
        public const string BleSensorNotifySendCharacteristicOld = "5a1e0012-7c3b-4f6e-9d2a-3b8e6c4f1a20";
        public const string BleSensorNotifyReceiveCharacteristicOld = "5a1e0013-7c3b-4f6e-9d2a-3b8e6c4f1a20";
    }
}
