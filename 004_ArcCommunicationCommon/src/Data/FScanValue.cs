/*
 * Holds one F-scan point: nullable frequency, permittivity and conductivity under camelCase JSON
 * keys, and text for unit, measuring point and timestamp, plus an integer data id. WeldetixData
 * groups these points by exact timestamp string. DisplayValue renders the permittivity through
 * ExportHelper for export and is kept out of JSON.
 */
using Arc.Common.Util;
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// The F-Scan value.
    /// </summary>
    public class FScanValue
    {
        /// <summary>
        /// These are nullable, so a missing reading stays null instead of 0. A null permittivity is
        /// passed as null to ExportHelper.ConvertFloatToString.
        /// </summary>
        private double? _frequency;
        private double? _permittivity;
        private double? _conductivity;
        /// <summary>
        /// FrequencyUnit and the properties after it carry no JsonProperty attribute, so Newtonsoft
        /// by default uses the property name itself, such as "MeasuringPoint", as the JSON key.
        /// </summary>
        private string _frequencyUnit;
        private string _measuringPoint;
        private string _timestamp;
        /// <summary>
        /// Starts at 0 when the JSON gives no value.
        /// </summary>
        private int _dataId = 0;

        #region Attributes
        [JsonProperty("frequency")]
        public double? Frequency
        {
            get { return _frequency; }
            set { _frequency = value;}
        }

        [JsonProperty("permittivity")]
        public double? Permittivity
        {
            get { return _permittivity; }
            set { _permittivity = value; }
        }

        [JsonProperty("conductivity")]
        public double? Conductivity
        {
            get { return _conductivity; }
            set { _conductivity = value; }
        }

        
        public string FrequencyUnit
        {
            get { return _frequencyUnit; }
            set { _frequencyUnit = value;}
        }

        public string MeasuringPoint
        {
            get { return _measuringPoint; }
            set { _measuringPoint = value; }
        }

        /// <summary>
        /// Kept as a string; WeldetixData matches scans by exact string equality on it.
        /// </summary>
        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        public int DataId
        {
            get { return _dataId; }
            set { _dataId = value; }
        }

        /// <summary>
        /// The permittivity as export text.
        /// </summary>
        [JsonIgnore]
        public string DisplayValue => ExportHelper.ConvertFloatToString(_permittivity);
        #endregion
    }
}
