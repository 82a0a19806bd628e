using Arc.Communication.Common.Data;
using Newtonsoft.Json;

namespace ArcAir.Models;

/// <summary>
/// This is the deserialization target for a SignalR message; GetSupportedComPort copies it into the
/// shared SupportedComPort type.
/// </summary>
public class ReceivedSupportedComPort
{
    #region Json Mapped

    [JsonProperty("manufacturerName")]
    public string ManufacturerName { get; set; }


    [JsonProperty("productName")]
    public string ProductName { get; set; }

    #endregion

    /// <summary>
    /// The SignalR message gets deserialized into this class. Use this method to map the received data into the supported com port class.
    /// </summary>
    public SupportedComPort GetSupportedComPort()
    {
        // Only the manufacturer and product names are carried over; when either is absent it stays
        // null.
        return new SupportedComPort
        {
            ManufacturerName = ManufacturerName,
            ProductName = ProductName
        };
    }
}
