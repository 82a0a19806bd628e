/*
 * Carries one calibration reference as an id and a name, which Newtonsoft reads from or writes to
 * JSON under the keys "id" and "name".
 */
using Newtonsoft.Json;

namespace ArcAir.Models
{
    /// <summary>
    /// Eine Kalibrierungsreferenz
    /// </summary>
    public class CalibrationPoint
    {
        private int id;
        private string name;


        #region Konstruktoren

        #endregion


        #region Properties

        [JsonProperty("id")]
        public int Id { get => id; set => id = value; }

        [JsonProperty("name")]
        public string Name { get => name; set => name = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
