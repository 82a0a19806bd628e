using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// Result code of a sensor firmware update, with versions before and after when known.
    /// </summary>
    public class SensorFirmwareUpdateResult
    {
        /// <summary>
        /// The meaning of each result code is defined by the caller, not here.
        /// </summary>
        private int _result;
        private string _previousFirmwareVersion;
        private string _newFirmwareVersion;

        /// <summary>
        /// Leaves both version strings null, for results where no versions are reported.
        /// </summary>
        public SensorFirmwareUpdateResult(int result)
        {
            this._result = result;
        }

        /// <summary>
        /// Versions are stored as given; null or empty strings are accepted.
        /// </summary>
        public SensorFirmwareUpdateResult(int result, string previousFirmwareVersion, string newFirmwareVersion)
        {
            this._result = result;
            this._previousFirmwareVersion = previousFirmwareVersion;
            this._newFirmwareVersion = newFirmwareVersion;
        }

        #region Attributes
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        [JsonProperty("result")]
        public int Result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// Gets or sets the previous firmware version
        /// </summary>
        /// <value>The previous firmware version</value>
        [JsonProperty("previousFirmwareVersion")]
        public string PreviousFirmwareVersion
        {
            get { return _previousFirmwareVersion; }
            set { _previousFirmwareVersion = value; }
        }

        /// <summary>
        /// Gets or sets the new firmware version
        /// </summary>
        /// <value>The new firmware version</value>
        [JsonProperty("newFirmwareVersion")]
        public string NewFirmwareVersion
        {
            get { return _newFirmwareVersion; }
            set { _newFirmwareVersion = value; }
        }
        #endregion

    }
}
