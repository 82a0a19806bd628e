/*
 * Looks up a sensor type string from a reference and extension number in one shared static list,
 * which InitializeLookupTable replaces and GetSensorType scans in order.
 */
using System;
using System.Collections.Generic;
using Arc.Communication.Common.Data;

namespace Arc.Communication.Common
{
    public static class UniqueSensorIdLookupTable
    {
        private static List<UniqueSensorIdMap> _lookupTable = new List<UniqueSensorIdMap>();

        /// <summary>
        /// Initialize lookup table.
        /// </summary>
        /// <param name="lookupTable"></param>
        public static void InitializeLookupTable(List<UniqueSensorIdMap> lookupTable)
        {
            // Keeps the caller's list itself, so later edits to it affect lookups.
            _lookupTable = lookupTable;
        }

        /// <summary>
        /// Get UniqueSensorID equivalent sensor type (sensor-code e.g.)
        /// </summary>
        /// <param name="referenceNumber"></param>
        /// <param name="extensionNumber"></param>
        /// <returns></returns>
        public static string GetSensorType(string referenceNumber, string extensionNumber)
        {
            var returnValue = String.Empty;
            foreach (var item in _lookupTable)
            {
                if (!referenceNumber.Equals(item.SensorRef))
                {
                    continue;
                }

                // An entry without extension number matches any extension for its reference, so
                // list order decides: with (R1, empty) before (R1, E2), asking for E2 still
                // returns the first type.
                if (string.IsNullOrEmpty(item.ExtensionNr))
                {
                    returnValue = item.SensorType;
                    break;
                }
                if (referenceNumber.Equals(item.SensorRef) && extensionNumber.Equals(item.ExtensionNr))
                {
                    returnValue = item.SensorType;
                    break;
                }
            }
           
            // Empty when no entry matches.
            return returnValue;
        }
    }
}
