/*
 * Maps a single right, an integer id with a name, from JSON.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class Right
{
    #region Json mapped

    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    #endregion
}
