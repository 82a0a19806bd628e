namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Errors of the connection event registration; OK must stay 0, the value of ResultCode.Success.
    /// </summary>
    public enum CommunicationError
    {
        OK = 0,
        ConnectionStateChangedHandlerNotDefined,
        RegisterConnectionEventsFailed,
        UnregisterConnectionEventsFailed
    }
}
