using System;

namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// Each communication channel could implement certain notifications to return information.
    /// </summary>
    public interface ICommunicationChannelNotifications
    {
        /// <summary>
        /// Notifies the caller for several notifications on the communication channel.
        /// </summary>
        event EventHandler<NotificationEventArgs> Notify;
    }
}
