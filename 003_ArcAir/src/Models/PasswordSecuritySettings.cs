/*
 * Maps password policy settings from camelCase JSON. These are a minimum length, whether digits,
 * special characters and mixed case are required, and an expiration duration with its unit and an
 * on/off flag.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class PasswordSecuritySettings
{
    /// <summary>
    /// This is nullable, so an absent length stays null rather than zero.
    /// </summary>
    [JsonProperty("passwordLevelLength")]
    public int? PasswordLevelLength { get; set; }

    [JsonProperty("passwordLevelNumber")]
    public bool PasswordLevelNumber { get; set; }

    [JsonProperty("passwordLevelSpecialCharacters")]
    public bool PasswordLevelSpecialCharacters { get; set; }

    [JsonProperty("passwordLevelUpperLowerCase")]
    public bool PasswordLevelUpperLowerCase { get; set; }

    [JsonProperty("passwordExpirationDuration")]
    public int PasswordExpirationDuration { get; set; }

    [JsonProperty("passwordExpirationUnit")]
    public string PasswordExpirationUnit { get; set; }

    [JsonProperty("passwordExpirationEnabled")]
    public bool PasswordExpirationEnabled { get; set; }
}
