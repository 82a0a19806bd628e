using Newtonsoft.Json;

namespace ArcAir.Models.RecordMeasuredVariables;

public class MeasurementColumn
{
    /// <summary>
    /// Description of the column from trace file header measurement types
    /// Corresponds to description descriptionMetadata
    /// </summary>
    [JsonProperty("description")]
    public string Description { get; set; }

    /// <summary>
    /// Unit of measurement
    /// Corresponds to unit in metadata
    /// </summary>
    [JsonProperty("unit")]
    public string Unit { get; set; }

    /// <summary>
    /// Register address
    /// Corresponds to register_address
    /// </summary>
    [JsonProperty("registerAddress")]
    public long RegisterAddress { get; set; }  

    /// <summary>
    /// Tag name associated with the measurement (optional, can be null)
    /// Corresponds to tag_name
    /// </summary>
    [JsonProperty("tagName")]
    public string TagName { get; set; }        
           
}
