/*
 * Maps an RS-485 device entry from camelCase JSON. It holds an integer id, manufacturer and
 * product names, a friendly name and a flag marking the default device.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class Rs485Device
{
    #region Json mapped

    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("manufacturerName")]
    public string ManufacturerName { get; set; }

    [JsonProperty("productName")]
    public string ProductName { get; set; }

    [JsonProperty("friendlyName")]
    public string FriendlyName { get; set; }

    [JsonProperty("isDefault")]
    public bool IsDefault { get; set; }

    #endregion
}
