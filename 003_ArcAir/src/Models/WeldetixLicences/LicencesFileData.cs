/*
 * Parses four or five "label: value" text lines into licence fields that also serialize as JSON.
 * Each line is split on colons, and its second piece, trimmed, becomes the property. An optional
 * fifth line sets the transfer flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ArcAir.Models.WeldetixLicences
{
    public class LicencesFileData
    {
        public LicencesFileData() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicencesFileData(IReadOnlyList<string> sourceData)
        {
            // Any other line count returns early and leaves every property at its default instead
            // of throwing.
            if (sourceData == null || sourceData.Count > 5 || sourceData.Count < 4)
            {
                return;
            }

            char[] separator = new char[] { ':' };

            string[] sensorNameArray = sourceData[0].TrimEnd().Split(separator, StringSplitOptions.RemoveEmptyEntries);
            // For "Sensor Name: ABC" this yields "ABC"; a line without a colon throws, and text
            // after a second colon is dropped.
            SensorName = sensorNameArray[1].Trim();

            string[] sensorIdArray = sourceData[1].Trim().Split(separator, StringSplitOptions.RemoveEmptyEntries);
            SensorId = sensorIdArray[1].Trim();

            string[] LicenceArray = sourceData[2].Trim().Split(separator, StringSplitOptions.RemoveEmptyEntries);
            Licence = LicenceArray[1].Trim();

            string[] keyArray = sourceData[3].Trim().Split(separator, StringSplitOptions.RemoveEmptyEntries);
            LicenceKey = keyArray[1].Trim();

            if (sourceData.Count == 5)
            {
                string[] transferArray = sourceData[4].Trim().Split(separator, StringSplitOptions.RemoveEmptyEntries);
                // Only the exact, case-sensitive value "Transferable" sets true; with four lines
                // the flag stays false.
                IsTransfer = transferArray[1].Trim() == "Transferable";
            }
        }

        [JsonProperty("sensorName")]
        public string SensorName { get; set; }

        [JsonProperty("sensorId")]
        public string SensorId { get; set; }

        [JsonProperty("licence")]
        public string Licence { get; set; }

        [JsonProperty("isTransfer")]
        public bool IsTransfer { get; set; }

        [JsonProperty("licenceKey")]
        public string LicenceKey { get; set; }

        /// <summary>
        /// Not set by the parsing constructor.
        /// </summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }


}
