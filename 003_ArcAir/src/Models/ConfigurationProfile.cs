/*
 * Describes a device configuration profile as three strings, which Newtonsoft maps to the JSON
 * keys "id", "name" and "profile".
 */
using Newtonsoft.Json;

namespace ArcAir.Models
{
    /// <summary>
    /// Konfigurationsprofil eines Geräts
    /// </summary>
    public class ConfigurationProfile
    {
        private string id;
        private string name;
        private string profile;


        #region Konstruktoren

        #endregion


        #region Properties

        [JsonProperty("id")]
        public string Id { get => id; set => id = value; }

        [JsonProperty("name")]
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// The profile content is kept as one opaque string, and nothing in this class parses or
        /// checks it.
        /// </summary>
        [JsonProperty("profile")]
        public string Profile { get => profile; set => profile = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
