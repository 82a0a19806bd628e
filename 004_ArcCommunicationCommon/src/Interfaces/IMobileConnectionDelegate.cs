using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    ///     This interface is responsible for the notifications of the information send by the mobile module via Blue
    /// </summary>
    public interface IMobileConnectionDelegate
    {
        /// <summary>
        /// State of connection of Mobile Communication Channel has been changed. Only Bluetooth Mobile Communication Channel
        /// informs about state changes.
        /// Return 0 if all is well, other code if something went wrong.
        /// </summary>
        /// <param name="newState">New state.</param>
        void MobileConnectionStateChanged(ConnectionState newState);
    }
}
