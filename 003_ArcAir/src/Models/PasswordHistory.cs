/*
 * Maps one stored password entry of a user from camelCase JSON, with its salt, an integer id and a
 * creation time kept as a string.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class PasswordHistory
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("userId")]
    public string UserId { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("salt")]
    public string Salt { get; set; }

    [JsonProperty("createTime")]
    public string CreateTime { get; set; }
}
