using System.ComponentModel;

namespace ArcAir.Common
{
    /// <summary>
    /// Which channels the communication facade gets: the UWP provider (Bluetooth LE and RS-485) or the
    /// USB provider (RS-485 only). The description is the name, as the page sends it back by name.
    /// </summary>
    public enum CommunicationConfiguration
    {
        [Description("Usb")]
        Usb,

        [Description("Uwp")]
        Uwp
    }
}
