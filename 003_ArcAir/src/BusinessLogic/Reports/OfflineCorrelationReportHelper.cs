/*
 * Converts a 32-bit status word from an offline correlation into status codes and their text
 * strings. GetExceptionMessages tests the bit positions in BitFieldConfig through
 * ReportFunctions.Instance.IsBitSet. GetMessages joins the Mapping strings for every code found
 * with "</br>", while GetStatus reduces the same list to one overall status string.
 * IsFailedCorrelation compares a string with the failed status string, and
 * GetCorrelationPointsStatus reads six point flags from a register found in validation data.
 */
namespace ArcAir.BusinessLogic.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Quasavel.GMP.ARCLink.ArcFileHandler;

    public static class OfflineCorrelationReportHelper
    {
        /// <summary>
        /// Every code GetExceptionMessages can return is looked up here with the indexer, so a code
        /// added to BitFieldConfig needs a matching entry here or GetMessages and GetStatus throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<OfflineCorrelationStatus, string> Mapping = new Dictionary<OfflineCorrelationStatus, string>
        {
            { OfflineCorrelationStatus.TEMPERATURE_TOO_HIGH, "TemperatureTooHighText" },
            { OfflineCorrelationStatus.TEMPERATURE_TOO_LOW, "TemperatureTooLowText" },
            { OfflineCorrelationStatus.DRIFT_TEMPERATURE, "DriftTemperatureText" },
            { OfflineCorrelationStatus.INVALID_INPUT_VALUE, "InvalidInputValueText" },
            { OfflineCorrelationStatus.ABSORPTION_TOO_LOW, "AbsorptionTooLowText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE, "OfflineCorrelationStatusActiveText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_INACTIVE, "OfflineCorrelationStatusInactiveText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_INITIALIZED, "OfflineCorrelationStatusInitializedText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_ASSIGNED, "OfflineCorrelationStatusAssignedText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_UNKNOWN_STATUS, "OfflineCorrelationStatusUnknownText" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_INACTIVE, "OfflineCorrelationStatusTextInactive" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_ASSIGNED, "OfflineCorrelationStatusTextAssigned" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_INITIALIZED, "OfflineCorrelationStatusTextInitialized" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_ACTIVE, "OfflineCorrelationStatusTextActive" },
            { OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_FAILED, "OfflineCorrelationStatusTextFailed" }
        };

        /// <summary>
        /// Maps a bit position to a status code; bits not listed here, such as 22 or 25 to 27, are
        /// never reported.
        /// </summary>
        private static readonly Dictionary<int, OfflineCorrelationStatus> BitFieldConfig = new Dictionary<int, OfflineCorrelationStatus>
        {
            { 19, OfflineCorrelationStatus.TEMPERATURE_TOO_HIGH },
            { 20, OfflineCorrelationStatus.TEMPERATURE_TOO_LOW },
            { 21, OfflineCorrelationStatus.DRIFT_TEMPERATURE },
            { 23, OfflineCorrelationStatus.INVALID_INPUT_VALUE },
            { 24, OfflineCorrelationStatus.ABSORPTION_TOO_LOW },
            { 28, OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE },
            { 29, OfflineCorrelationStatus.OFFLINE_CORRELATION_INITIALIZED },
            { 30, OfflineCorrelationStatus.OFFLINE_CORRELATION_ASSIGNED }
        };

        public static string GetMessages(uint bitValue)
        {
            // Example: with only bit 19 set, the list is TEMPERATURE_TOO_HIGH then
            // OFFLINE_CORRELATION_INACTIVE, so the result is
            // "TemperatureTooHighText</br>OfflineCorrelationStatusInactiveText".
            var exceptionMessages = GetExceptionMessages(bitValue).Select(error => Mapping[error]);
            return string.Join("</br>", exceptionMessages);
        }

        public static string GetStatus(uint bitValue)
        {
            var statusMessages = GetExceptionMessages(bitValue);

            // GetExceptionMessages adds the inactive code whenever bit 28 is clear, so any word
            // without bit 28 ends here, whatever its other bits are.
            if (statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_INACTIVE))
            {
                return Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_INACTIVE];
            }

            // The exact counts mean that any error bit set next to the state bits gives the failed
            // status: bits 28, 29 and 30 give assigned, but adding bit 21 makes the count 4.
            if (statusMessages.Count == 3 &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE) &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_INITIALIZED) &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_ASSIGNED))
            {
                return Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_ASSIGNED];
            }

            if (statusMessages.Count == 2 &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE) &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_INITIALIZED))
            {
                return Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_INITIALIZED];
            }

            // Bit 28 alone gives active; a combination such as 28 with 30 but not 29 matches no
            // branch and falls through to failed.
            if (statusMessages.Count == 1 &&
                statusMessages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE))
            {
                return Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_ACTIVE];
            }

            return Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_FAILED];
        }

        /// <summary>
        /// Collects the codes for set bits in BitFieldConfig enumeration order, then appends the
        /// inactive code when the active bit is clear.
        /// </summary>
        private static List<OfflineCorrelationStatus> GetExceptionMessages(uint bitValue)
        {
            var messages = new List<OfflineCorrelationStatus>();

            foreach (var key in BitFieldConfig.Keys)
            {
                if (ReportFunctions.Instance.IsBitSet(bitValue, key))
                {
                    messages.Add(BitFieldConfig[key]);
                }
            }

            if (!messages.Contains(OfflineCorrelationStatus.OFFLINE_CORRELATION_ACTIVE))
            {
                messages.Add(OfflineCorrelationStatus.OFFLINE_CORRELATION_INACTIVE);
            }

            if (messages.Count == 0)
            {
                messages.Add(OfflineCorrelationStatus.OFFLINE_CORRELATION_UNKNOWN_STATUS);
            }

            return messages;
        }

        public static bool[] GetCorrelationPointsStatus(List<ValidationData> content, int register, int startIndex)
        {
            // Index i holds point i + 1. Every entry starts false, which is also the result for a
            // missing register.
            var isSet = new bool[6];

            // Find returns a default entry (null value) if no entry matches the register, so a
            // missing register returns all false below.
            var status = content.Find(o => o.register == register);

            if (status.value == null)
            {
                return isSet;
            }

            // ReportFunctions derives the status word from the found entry using startIndex; only
            // bits 1 to 6 of it are read below.
            var statusDataValue =
                ReportFunctions.Instance.GetStatusAsHexValue(startIndex, status);

            for (var i = 0; i < isSet.Length; i++)
            {
                // Check correlation points 1 - 6 (bits 1 - 6)                              
                isSet[i] = ReportFunctions.Instance.IsBitSet(statusDataValue, i + 1);
            }

            return isSet;
        }

        public static bool IsFailedCorrelation(string correlationStatus)
        {
            // string.Equals does an exact ordinal comparison with the failed status string, so
            // null or any other status returns false.
            return string.Equals(correlationStatus, Mapping[OfflineCorrelationStatus.OFFLINE_CORRELATION_STATUS_FAILED]);
        }
    }
}
