/*
 * Lists notification kinds; NewAdvancedDongle is an alias sharing AdvancedDongleAvailable's value.
 */
namespace Arc.Communication.Common.Interfaces
{
    public enum NotificationType
    {
        AdvancedDongleAvailable,
        SensorConnectionStateChanged,
        MobileConnectionStateChanged,
        NewAdvancedDongle = AdvancedDongleAvailable
    }
}
