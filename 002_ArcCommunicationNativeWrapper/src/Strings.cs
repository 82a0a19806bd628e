namespace Arc.Communication.NativeWrapper
{
    /// <summary>
    /// Log message templates.
    /// </summary>
    internal static class Strings
    {
        public const string UI_GotDisconnected = "The sensor is not connected (error {0}).";
        public const string ConnectedSensornullperformedOn = "No sensor is connected; the call was made for measuring point {0}.";
        public const string ConnectedSensormeasuringPointPerformedOn = "The connected sensor is measuring point {0}; the call was made for measuring point {1}.";
    }
}
