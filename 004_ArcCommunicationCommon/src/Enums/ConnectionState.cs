namespace Arc.Communication.Common.Enums
{
    /// <summary>
    ///     ARC device connection states. Connection states are available for any kind
    ///     of communication: Bluetooth, ZigBee and serial.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        ///     The connected successfully state.
        /// </summary>
        ConnectedSuccessfully,

        /// <summary>
        ///     The connecting failed state.
        /// </summary>
        ConnectFailed,

        /// <summary>
        ///     The disconnected successfully state.
        /// </summary>
        DisconnectedSuccessfully,

        /// <summary>
        ///     The disconnecting failed state.
        /// </summary>
        DisconnectFailed,

        /// <summary>
        /// Failes to connect because signal strength was too low
        /// </summary>
        ConnectFailedLowBleSignal = 10,

        NoConnectionExisting,

        PreviousConnectionLost,

        Connexion,

        Connected = ConnectedSuccessfully,

        Disconnected = DisconnectedSuccessfully
    }
}
