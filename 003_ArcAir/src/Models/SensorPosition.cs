/*
 * Pairs an integer position with a string guid under the JSON keys "position" and "guid". An
 * absent position reads as 0, and an absent guid reads as null.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class SensorPosition
{
    private int position;
    private string guid;
    [JsonProperty("position")]
    public int Position
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
        }
    }

    [JsonProperty("guid")]
    public string Guid
    {
        get
        {
            return guid;
        }
        set
        {
            guid = value;
        }
    }
}
