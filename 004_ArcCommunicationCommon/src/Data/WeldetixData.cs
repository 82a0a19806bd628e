using Arc.Common.Util;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// The Weldetix data.
    /// </summary>
    public class WeldetixData
    {
        /// <summary>
        /// Null until assigned; every lookup below dereferences it and throws
        /// NullReferenceException if unset.
        /// </summary>
        private List<MeasurementChannel> _measurementChannels;
        /// <summary>
        /// Backs FrequencyUnit; one unit for all scan frequencies in FScanValues.
        /// </summary>
        private string _frequencyUnit;
        private string _permittivityUnit;
        private string _conductivityUnit;
        private List<FScanValue> _fScanValues;

        #region Attributes
        [JsonProperty("measurementChannels")]
        public List<MeasurementChannel> MeasurementChannels
        {
            get { return _measurementChannels; }
            set { _measurementChannels = value;}
        }

        [JsonProperty("frequencyUnit")]
        public string FrequencyUnit
        {
            get { return _frequencyUnit; }
            set { _frequencyUnit = value; }
        }

        [JsonProperty("permittivityUnit")]
        public string PermittivityUnit
        {
            get { return _permittivityUnit; }
            set { _permittivityUnit = value; }
        }

        [JsonProperty("conductivityUnit")]
        public string ConductivityUnit
        {
            get { return _conductivityUnit; }
            set { _conductivityUnit = value; }
        }
       
        /// <summary>
        /// Null until assigned; GetFScanValuesByTimestamp throws on null.
        /// </summary>
        [JsonProperty("fScanValues")]
        public List<FScanValue> FScanValues
        {
            get { return _fScanValues; }
            set { _fScanValues = value; }
        }
        
        /// <summary>
        /// Get value of measurement channel by channel numner(enum value).
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public double? GetMeasurementChannelValue(MeasurementChannelNumber channelNumber)
        {
            // Find returns the first match only, so with several timestamps the earliest-listed
            // channel of that number wins.
            MeasurementChannel foundMeasurementChannel = MeasurementChannels.Find(measurementChannel => measurementChannel.ChannelNumber == (uint)channelNumber);
            if (foundMeasurementChannel == null)
            {
                // Null both when the channel is missing and when it exists with a null value.
                return null;
            }
            return foundMeasurementChannel.Value;
        }
        /// <summary>
        /// Get value of measurement channel string with specific format by channel numner(enum value).
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public string GetMeasurementChannelStringValue(MeasurementChannelNumber channelNumber, string format)
        {
            // Formatting of a null value is left to ExportHelper.
            return ExportHelper.FormatValueString(this.GetMeasurementChannelValue(channelNumber), format);
        }
          /// <summary>
        /// Get value of measurement channel string with 2 decimal places by channel numner(enum value).
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public string GetMeasurementChannel2DecimalPlaceString(MeasurementChannelNumber channelNumber)
        {
            return ExportHelper.Format2DecimalPlaceString(this.GetMeasurementChannelValue(channelNumber));
        }

        /// <summary>
        /// Get value of measurement channel string with 2 decimal places by channel numner(enum value) and timestamp.
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public string GetMeasurementChannel2DecimalPlaceByTimestamp(MeasurementChannelNumber channelNumber, string timestamp)
        {
            // Both channel number and exact timestamp string must match; no match passes null on
            // to the converter.
            MeasurementChannel foundMeasurementChannel = MeasurementChannels.Find(measurementChannel => measurementChannel.ChannelNumber == (uint)channelNumber && measurementChannel.Timestamp == timestamp);
            return ExportHelper.ConvertFloatToString(foundMeasurementChannel?.Value);
        }

        /// <summary>
        /// Get MeasurementChannel with timestamp.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public List<MeasurementChannel> GetMeasurementChannelByTimestamp(string timestamp)
        {
            // Returns a new list, possibly empty; the channels themselves are shared, not copied.
            return MeasurementChannels.FindAll(measurementChannel => measurementChannel.Timestamp == timestamp);
        }

        /// <summary>
        /// Get value of measurement channel string with 2 decimal places from the given channels by channel numner(enum value).
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public string GetMeasurementChannel2DecimalPlaceByChannelNumber(List<MeasurementChannel>  measurementChannels, MeasurementChannelNumber channelNumber)
        {
            // Searches the passed list, not MeasurementChannels, so it works on a subset from
            // GetMeasurementChannelByTimestamp.
            MeasurementChannel foundChannel = measurementChannels.Find(measurementChannel => measurementChannel.ChannelNumber == (uint)channelNumber);
            if (foundChannel == null)
            {
                // A missing channel gives an empty string, unlike GetMeasurementChannelUnit which
                // returns null.
                return string.Empty;
            }
            return ExportHelper.ConvertFloatToString(foundChannel.Value);
        }

        /// <summary>
        /// Get FScanValues with timestamp.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public List<FScanValue> GetFScanValuesByTimestamp(string timestamp)
        {
            return FScanValues.FindAll(fScanValues => fScanValues.Timestamp == timestamp);
        }

        /// <summary>
        ///  Get unit of measurement channel  by channel numner(enum value).
        /// </summary>
        /// <param name="channelNumber"></param>
        /// <returns></returns>
        public string GetMeasurementChannelUnit(MeasurementChannelNumber channelNumber)
        {
            // First channel with this number supplies the unit, whatever its timestamp.
            MeasurementChannel foundMeasurementChannel = MeasurementChannels.Find(measurementChannel => measurementChannel.ChannelNumber == (uint)channelNumber);
            if (foundMeasurementChannel == null)
            {
                return null;
            }
            return foundMeasurementChannel.Unit;
        }
        #endregion

    }
}
