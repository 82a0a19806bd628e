using Newtonsoft.Json;

namespace ArcAir.Models.RecordMeasuredVariables;

/// <summary>
/// Represents the structure of a trace file 
/// 1. Header section (first 400 chars)
/// 2. Measurement columns list
/// </summary>
public class TraceFileStructure
{    
    /// <summary>
    /// Original file path
    /// </summary>
    [JsonProperty("filePath")]
    public string FilePath { get; set; }
    
    /// <summary>
    /// File name
    /// </summary>
    [JsonProperty("fileName")]
    public string FileName { get; set; }  

    /// <summary>
    /// First 400 characters of the file (header section)
    /// </summary>
    [JsonProperty("headerSection")]
    public string HeaderSection { get; set; }   
    
    /// <summary>
    /// List of measurement columns with metadata
    /// </summary>
    [JsonProperty("measurementColumns")]
    public MeasurementColumn[] MeasurementColumns { get; set; }        
}
