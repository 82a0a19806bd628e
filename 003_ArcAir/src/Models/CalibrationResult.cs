/*
 * Holds a calibration run's outcome as read from JSON: a success flag, an error key and a list of
 * untyped extra values.
 */
using Newtonsoft.Json;

namespace ArcAir.Models
{
    /// <summary>
    /// Ergebnis eines Kalibrierungsvorgangs
    /// </summary>
    public class CalibrationResult
    {
        private string errorKey;
        private object[] properties;
        private bool success;


        #region Konstruktoren

        #endregion


        #region Properties

        [JsonProperty("errorKey")]
        public string ErrorKey { get => errorKey; set => errorKey = value; }

        /// <summary>
        /// Typed as an object array, so each element arrives as whatever Newtonsoft builds for
        /// untyped JSON, and readers must check its runtime type before use.
        /// </summary>
        [JsonProperty("properties")]
        public object[] Properties { get => properties; set => properties = value; }

        [JsonProperty("success")]
        public bool Success { get => success; set => success = value; }

        #endregion


        #region Methoden


        #endregion
    }
}
