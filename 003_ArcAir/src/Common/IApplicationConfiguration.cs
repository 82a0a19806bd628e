/*
 * Application settings: the writable communication channel choice and the read-only mobile link
 * timing values.
 */
using Arc.Communication.Common.Interfaces;

namespace ArcAir.Common
{
    public interface IApplicationConfiguration
    {
        CommunicationConfiguration CommunicationConfiguration { get; set; }

        IMobileCommunicationTimeOuts MobileCommunicationTimeOuts { get; }
    }
}
