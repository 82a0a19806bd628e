using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// One glucose sensor reading: four S transmission, four ATR and four REF reflection channels,
    /// plus warning and error words and a lactate result.
    /// </summary>
    public class GlucoseData
    {
        /// <summary>
        /// Each channel value is nullable so a missing channel is distinguishable from a zero
        /// reading.
        /// </summary>
        private float? _s1Value;
        private float? _s2Value;
        private float? _s3Value;
        private float? _s4Value;
        private float? _atr1Value;
        private float? _atr2Value;
        private float? _atr3Value;
        private float? _atr4Value;
        /// <summary>
        /// One unit string is shared by all four ATR values.
        /// </summary>
        private string _atrUnit;
        private float? _ref1Value;
        private float? _ref2Value;
        private float? _ref3Value;
        private float? _ref4Value;
        /// <summary>
        /// One unit string is shared by all four REF values.
        /// </summary>
        private string _refUnit;
        /// <summary>
        /// The warning and error words are uint fields, default 0 when not sent.
        /// </summary>
        private uint _measurementWarnings;
        private uint _calibrationWarnings;
        private uint _interfaceWarnings;
        private uint _hardwareWarnings;
        private uint _measurementErrors;
        private uint _calibrationErrors;
        private uint _interfaceErrors;
        private uint _hardwareErrors;
        private string _experimentId;
        private uint _experimentDataId;
        private float? _lactate;
        private string _lactateUnit;

        #region Attributes
        /// <summary>
        /// Gets or sets the s1 transmission value.
        /// </summary>
        /// <value>The s1 value.</value>
        [JsonProperty("s1Value")]
        public float? S1Value
        {
            get { return _s1Value; }
            set { _s1Value = value; }
        }

        /// <summary>
        /// Gets or sets the s2 transmission  value.
        /// </summary>
        /// <value>The s2 value.</value>
        [JsonProperty("s2Value")]
        public float? S2Value
        {
            get { return _s2Value; }
            set { _s2Value = value; }
        }
        /// <summary>
        /// Gets or sets the s3 transmission value.
        /// </summary>
        /// <value>The s3 value.</value>
        [JsonProperty("s3Value")]
        public float? S3Value
        {
            get { return _s3Value; }
            set { _s3Value = value; }
        }

        /// <summary>
        /// Gets or sets the s4 transmission value.
        /// </summary>
        /// <value>The s4 value.</value>
        [JsonProperty("s4Value")]
        public float? S4Value
        {
            get { return _s4Value; }
            set { _s4Value = value; }
        }
        /// <summary>
        /// Gets or sets the atr1 reflection value.
        /// </summary>
        /// <value>The atr1 value.</value>
        [JsonProperty("atr1Value")]
        public float? ATR1Value
        {
            get { return _atr1Value; }
            set { _atr1Value = value; }
        }

        /// <summary>
        /// Gets or sets the atr2 reflection value.
        /// </summary>
        /// <value>The atr2 value.</value>
        [JsonProperty("atr2Value")]
        public float? ATR2Value
        {
            get { return _atr2Value; }
            set { _atr2Value = value; }
        }
        /// <summary>
        /// Gets or sets the atr3 reflection value.
        /// </summary>
        /// <value>The atr3 value.</value>
        [JsonProperty("atr3Value")]
        public float? ATR3Value
        {
            get { return _atr3Value; }
            set { _atr3Value = value; }
        }
        /// <summary>
        /// Gets or sets the atr4 reflection value.
        /// </summary>
        /// <value>The atr4 value.</value>
        [JsonProperty("atr4Value")]
        public float? ATR4Value
        {
            get { return _atr4Value; }
            set { _atr4Value = value; }
        }
        /// <summary>
        /// Gets or sets the atr unit.
        /// </summary>
        /// <value>The atr unit.</value>
        [JsonProperty("atrUnit")]
        public string ATRUnit
        {
            get { return _atrUnit; }
            set { _atrUnit = value; }
        }
       
        /// <summary>
        /// Gets or sets the ref1 reflection value.
        /// </summary>
        /// <value>The ref1 value.</value>
        [JsonProperty("ref1Value")]
        public float? REF1Value
        {
            get { return _ref1Value; }
            set { _ref1Value = value; }
        }

        /// <summary>
        /// Gets or sets the ref2 reflection value.
        /// </summary>
        /// <value>The ref2 value.</value>
        [JsonProperty("ref2Value")]
        public float? REF2Value
        {
            get { return _ref2Value; }
            set { _ref2Value = value; }
        }
        /// <summary>
        /// Gets or sets the ref3 reflection value.
        /// </summary>
        /// <value>The ref3 value.</value>
        [JsonProperty("ref3Value")]
        public float? REF3Value
        {
            get { return _ref3Value; }
            set { _ref3Value = value; }
        }
        /// <summary>
        /// Gets or sets the ref4 reflection value.
        /// </summary>
        /// <value>The ref4 value.</value>
        [JsonProperty("ref4Value")]
        public float? REF4Value
        {
            get { return _ref4Value; }
            set { _ref4Value = value; }
        }
        /// <summary>
        /// Gets or sets the reflection unit.
        /// </summary>
        /// <value>The reflection unit.</value>
        [JsonProperty("refUnit")]
        public string REFUnit
        {
            get { return _refUnit; }
            set { _refUnit = value; }
        }
        /// <summary>
        /// Stored as a raw uint word; no individual bits are decoded here.
        /// </summary>
        [JsonProperty("measurementWarnings")]
        public uint MeasurementWarnings
        {
            get { return _measurementWarnings; }
            set { _measurementWarnings = value; }
        }
        [JsonProperty("calibrationWarnings")]
        public uint CalibrationWarnings
        {
            get { return _calibrationWarnings; }
            set { _calibrationWarnings = value; }
        }
        [JsonProperty("interfaceWarnings")]
        public uint InterfaceWarnings
        {
            get { return _interfaceWarnings; }
            set { _interfaceWarnings = value; }
        }

        [JsonProperty("hardwareWarnings")]
        public uint HardwareWarnings
        {
            get { return _hardwareWarnings; }
            set { _hardwareWarnings = value; }
        }

        /// <summary>
        /// Error words are kept separate from warnings and, like them, stay raw uint values.
        /// </summary>
        [JsonProperty("measurementErrors")]
        public uint MeasurementErrors
        {
            get { return _measurementErrors; }
            set { _measurementErrors = value; }
        }
        [JsonProperty("calibrationErrors")]
        public uint CalibrationErrors
        {
            get { return _calibrationErrors; }
            set { _calibrationErrors = value; }
        }
        [JsonProperty("interfaceErrors")]
        public uint InterfaceErrors
        {
            get { return _interfaceErrors; }
            set { _interfaceErrors = value; }
        }

        [JsonProperty("hardwareErrors")]
        public uint HardwareErrors
        {
            get { return _hardwareErrors; }
            set { _hardwareErrors = value; }
        }
        /// <summary>
        /// ExperimentId, ExperimentDataId, Lactate and LactateUnit have no JsonProperty and
        /// serialize under their Pascal-case names.
        /// </summary>
        public string ExperimentId
        {
            get { return _experimentId; }
            set { _experimentId = value; }
        }

        public uint ExperimentDataId
        {
            get { return _experimentDataId; }
            set { _experimentDataId = value; }
        }

        /// <summary>
        /// Null when no lactate value was reported.
        /// </summary>
        public float? Lactate 
        { get { return _lactate; } 
            set { _lactate = value; } 
        }

        public string LactateUnit 
        { 
            get { return _lactateUnit; } 
            set { _lactateUnit = value; } 
        }
        #endregion
    }
}
