/*
 * Maps a role with a Guid id, a name, a flag marking it as a default role, and the list of rights
 * it holds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class Role
{
    #region Json mapped

    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("isDefaultRole")]
    public bool IsDefaultRole { get; set; }

    [JsonProperty("rights")]
    public List<Right> Rights { get; set; }

    #endregion
}
