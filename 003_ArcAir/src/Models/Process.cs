/*
 * Maps a named process with a Guid id and the list of sensors it holds from camelCase JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class Process
{
    #region Json mapped

    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("sensors")]
    public List<Sensor> Sensors { get; set; }

    #endregion
}
