using Newtonsoft.Json;

namespace ArcAir.Models.RecordMeasuredVariables;

/// <summary>
/// Represents the recorded data content of a trace file
/// </summary>
public class TraceFileDataContent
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
    /// All data recorded in the trace file.
    /// </summary>
    [JsonProperty("columnData")]
    public string[] ColumnData { get; set; }
}
