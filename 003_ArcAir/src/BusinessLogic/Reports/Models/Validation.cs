/*
 * Holds the data for one sensor report: identity, user and approval fields, and many string arrays
 * grouped into calibration, communication, verification, correlation and product-calibration data.
 * The constructor sets only SensorType. Every helper below cuts that string at fixed positions, so
 * it must be non-null and long enough for each slice a helper reads. GetSensorTypeString checks
 * the first three characters against the device codes, while the private predicates test other
 * prefixes and characters 4 to 7. GetUnit turns a four-byte id in a ValidationData row into a
 * display suffix through UnitMap.
 */
using Arc.ArcServerLink.Connection;
using Arc.Serialization;
using ArcAir.BusinessLogic.Reports.Models.Parameters;
using Quasavel.GMP.ARCLink;
using Quasavel.GMP.ARCLink.ArcFileHandler;
using Serilog;
using System;
using System.Collections.Generic;

namespace ArcAir.BusinessLogic.Reports.Models
{
    public class Validation
    {
        /// <summary>
        /// Device codes: the first three characters of SensorType. The products' own codes are not in
        /// the repo; these are distinct from each other and from the literals the reports compare
        /// ("ArcWi1", "HC2", "OD600", "Universal MIX").
        /// </summary>
        public const string ArcWi1InVitro = "AWI";
        public const string Hammi2Co2 = "H2C";
        public const string Hammi2X = "H2X";
        public const string HammiX = "HMX";
        public const string Universal = "UNI";
        public const string UniversalMix = "UMX";
        public const string UniversalGMP = "UGM";
        public const string OD600 = "OD6";

        /// <summary>
        /// PublicationOnly lets several threads build the context logger at once, but all of them
        /// get the first one stored; it is created on first use, not when the type loads.
        /// </summary>
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(Log.ForContext<Validation>, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// No other property is set here, so the arrays, UnitMap and Props stay null until a caller
        /// fills them.
        /// </summary>
        public Validation(string sensorType)
        {
            SensorType = sensorType;
        }
        public long ID { get; set; }
        public long ReportId { get; set; }
        public ValidationType ReportType { get; set; }
        public DateTime TimeStamp { get; set; }
        public string TimeStampStr { get; set; }
        public DateTime ApproveTimeStamp { get; set; }
        public string ApproveTimeStampStr { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string SensorID { get; set; }
        public string SensorType { get; set; }
        public string SensorTypeDisp { get; set; }
        public string MeasuringPoint { get; set; }
        public string ArcViewSN { get; set; }
        public bool Printed { get; set; }
        public DateTime PrintDate { get; set; }
        public bool Viewed { get; set; }
        public bool IsSingleUse { get; set; }
        public DateTime CurrentDate { get; set; }
        public ReportSettings Props { get; set; }
        public ArcAir.Models.User User { get; set; }
        public bool SignValid { get; set; }

        public string Report_Type { get; set; }

        // Calibration Data
        public string[] AnalogInterface { get; set; }
        public string[] VerificationData1 { get; set; }
        public string[] VerificationData2 { get; set; }
        public string[] VerificationData3 { get; set; }
        public string[] InAirVerificationData { get; set; }
        public string[] Parameter { get; set; }
        public string[] ParameterText { get; set; }
        public string[] CaliSettings { get; set; }
        public string[] CaliSettingsTs2 { get; set; }
        public string[] CalibrationDataCoeff { get; set; }
        public string[] CalibrationDataCoeff_TS2 { get; set; }
        public string[] CalibrationDataHandheld { get; set; }
        public string[] CalibrationDataCP1 { get; set; }
        public string[] CalibrationDataCP1_TS2 { get; set; }
        public string[] CalibrationDataCP2 { get; set; }
        public string[] CalibrationDataCP2_TS2 { get; set; }
        public string[] CalibrationDataCP3_TS2 { get; set; }
        public string[] CalibrationDataCP4_TS2 { get; set; }
        public string[] CalibrationDataCP5_TS2 { get; set; }
        public string[] CalibrationDataCP6 { get; set; }
        public string[] CalibrationDataCP6_TS2 { get; set; }
        public string[] CalibrationDataForSU { get; set; }

        public string[] CapHistoryNo { get; set; }
        public string[] CapHistoryRefNumber { get; set; }
        public string[] CapHistorySerialNumber { get; set; }
        public string[] CapHistoryTimestamp { get; set; }

        // Communication Data
        public string[] SensorInfo { get; set; }
        public string[] FirmwareInfo { get; set; }
        public string[] SensorData { get; set; }
        public string[] DigiCommData { get; set; }
        public string[] AnaOut1Data { get; set; }
        public string[] AnaOut2Data { get; set; }
        public string[] DigOut1Data { get; set; }
        public string[] DigOut2Data { get; set; }
        public string[] CommTestData { get; set; }

        // Common datas
        public string[] CalibrationData { get; set; }
        public string[] MeasurementData { get; set; }
        public string[] VerificationData { get; set; }
        public string[] UserSpaceData { get; set; }
        public string[] SensorStatusData { get; set; }
        public string[] MeasurementSettings { get; set; }
        public string[] CaliStandard { get; set; }
        public string[] CaliStandardTs2 { get; set; }
        public string[] VerificationHeader { get; set; }
        public string[] CellDensityData { get; set; }
        public string[] WeldetixPermittivityCalibration { get; set; }
        public string[] VisiFermMilliAmpereData { get; set; }
        public string[] CO2SensorData { get; set; }
        public string[] ProductCalibrationData { get; set; }
        public string[] WeldetixSUProductCalibration { get; set; }
        public bool HasFailedVerification { get; set; }
        public bool HasFailedCalibration { get; set; }
        public bool HasFailedProductCalibration { get; set; }
        public bool HasFailedCommTest { get; set; }
        public bool HasFailedCorrelation { get; set; }
        public String FullName { get; set; }
        public String RoleName { get; set; }
        public String CreatedName { get; set; }
        public String CreatedTimeStampStr { get; set; }
        public String ApprovedBy { get; set; }
        public bool IsInAirVerification { get; set; }
        public String ApprovedUserName { get; set; }

        public String ApprovedUserRole { get; set; }

        public string CorrelationName { get; set; }

        public string CorrelationUnit { get; set; }

        public string CorrelationPointsCount { get; set; }

        public string[] CorrelationPoint1 { get; set; }
        public string[] CorrelationPoint2 { get; set; }
        public string[] CorrelationPoint3 { get; set; }
        public string[] CorrelationPoint4 { get; set; }
        public string[] CorrelationPoint5 { get; set; }
        public string[] CorrelationPoint6 { get; set; }

        public bool HasFailedArcWiCalibration { get; set; }
        public string[] ArcWiAdapterInfo { get; set; }

        public string[] ArcWiCalibrationData { get; set; }
        public enum StatusType
        {
            SensorStatus,
            DigitalCommunicationRate,
            DigitalParity,
            DigitalStop,
            AnalogMode,
            AnalogWarning,
            AnalogError,
            AnalogOutput,
            CalibrationCp1Status,
            CalibrationCp1StatusTs2,
            CalibrationCp2Status,
            CalibrationCp2StatusTs2,
            CalibrationCp6Status,
            CalibrationCp6StatusTs2,
            VerificationStatus,
            CommunicationStatus,
            CorrelationPointStatus,
            CorrelationPointError,
        }

        public List<object> ReportList { get; set; }
        public string AuditTrailHint { get; set; }
        public string AuditTrailTimeSpan { get; set; }
        /// <summary>
        /// Keys are the decimal text of the unsigned id that GetUnit reads, for example "12".
        /// Values are the unit text, which GetUnit puts after a space.
        /// </summary>
        public Dictionary<string, string> UnitMap { get; set; }

        /// <summary>
        /// Backed by long with explicit values that leave gaps, so values cannot be treated as
        /// consecutive indexes.
        /// </summary>
        public enum ValidationType : long
        {
            Calibration = 3L,
            Communication = 4L,
            Verification = 5L,
            Configuration = 7L,
            UserList = 8L,
            AuditTrail = 9L,
            ProductCalibration = 10L,
            OfflineCorrelation = 165L,
            ArcWiCalibration = 194L
        }

        /// <summary>
        /// Returns the device code (the first three characters of SensorType). A code shorter than
        /// three characters, or an unknown prefix, throws ArgumentOutOfRangeException. It is logged as a
        /// warning and rethrown, so callers must handle it.
        /// </summary>
        public string GetSensorTypeString()
        {
            // The catch also covers failures from Substring itself. A null SensorType throws
            // NullReferenceException, and it is logged and rethrown the same way as an unknown
            // code.
            try
            {
                // The reports compare this with the device codes and name their templates with it.
                switch (SensorType.Substring(0, 3))
                {
                    case ArcWi1InVitro:
                    case Hammi2Co2:
                    case Hammi2X:
                    case HammiX:
                    case Universal:
                    case UniversalMix:
                    case UniversalGMP:
                    case OD600:
                        // All eight codes return the same three-character prefix, so a longer
                        // SensorType such as a code followed by a suffix still matches.
                        return SensorType.Substring(0, 3);
                    default:
                        throw new ArgumentOutOfRangeException("SensorType", SensorType, "Please add the sensor type to sensor type");
                }
            }
            catch (Exception ex)
            {
                // There are no placeholders and the argument array is empty, so string.Format
                // returns the text unchanged.
                string format = "Failed to parse the switch IsTempSensor";
                object[] arguments = new object[0];

                string message = string.Format(format, arguments);

                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(ex, message);
                }
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// The static overload reads the string passed in, not SensorType. The string needs at
        /// least six characters, and at least eight when character 5 is not "L", or Substring
        /// throws.
        /// </summary>
        private static bool Is_HIA8_LIS(string sensorType)
        {
            // An "L" at index 5 decides the result before the numeric part is read.
            if (sensorType.Substring(5, 1) == "L")
            {
                return true;
            }
            int number;
            // Two characters that are not a number, such as "AB", give false instead of throwing.
            if (!int.TryParse(sensorType.Substring(6, 2), out number))
            {
                return false;
            }
            // The && binds tighter than ||, so the range is 40 to 69 or 80 and above. Tracing it,
            // 45 gives true, 75 gives false and 85 gives true.
            return number >= 40 && number < 70 || number >= 80;
        }

        /// <summary>
        /// Only the first three characters are compared; an ordinal, case-sensitive match is
        /// required.
        /// </summary>
        public bool IsLDOSensor()
        {
            return string.Equals(SensorType.Substring(0, 3), "LDO");
        }

        /// <summary>
        /// startIndex is a byte offset into the row's value, and subValidationNumber selects among
        /// rows that share a register.
        /// </summary>
        public string GetUnit(List<ValidationData> content, int register, int startIndex = 0, int subValidationNumber = 0)
        {
            // Find returns the first entry matching both Register and Sub; a later duplicate is
            // never read.
            var validationData = content.Find(data => data.Register == register && data.Sub == subValidationNumber);

            // With no value there is nothing to decode, so the caller gets an empty suffix rather
            // than a space.
            if (validationData.value == null)
            {
                return String.Empty;
            }

            // Reads four big-endian bytes from startIndex as an unsigned id (GetByteArray reverses
            // them for BitConverter).
            var unitId = BitConverter.ToUInt32(ReportHelper.GetByteArray(validationData, startIndex), 0);

            // All four bytes set (uint.MaxValue) is treated the same as a missing value and gives
            // an empty suffix.
            if (unitId == 4294967295)
            {
                return String.Empty;
            }
            // A known id gets a leading space so it can be appended straight after a number. For
            // example, id 12 with map entry "12" to "%" returns " %".
            if (UnitMap != null && UnitMap.ContainsKey(unitId.ToString()))
            {
                return " " + UnitMap[unitId.ToString()];
            }

            // An id missing from the map, or a null UnitMap, still returns one space. The
            // separator stays, but no unit text follows it.
            return " ";
        }

        /// <summary>
        /// This instance overload reads SensorType. It needs at least six characters, and it
        /// requires a "COS" or "LDO" prefix plus "LI" at positions 4 and 5.
        /// </summary>
        private bool Is_HIA8_LIS()
        {
            return (string.Equals(SensorType.Substring(0, 3), "COS") || string.Equals(SensorType.Substring(0, 3), "LDO"))
                && string.Equals(SensorType.Substring(4, 2), "LI");
        }

        /// <summary>
        /// This is true only for the "COS" prefix with "OX" at positions 4 and 5, so it needs at
        /// least six characters.
        /// </summary>
        private bool IsOXYSensor()
        {
            return string.Equals(SensorType.Substring(0, 3), "COS") && string.Equals(SensorType.Substring(4, 2), "OX");
        }

        /// <summary>
        /// It uses the same "OX" test as IsOXYSensor, but on the "LDO" prefix, so the two are never
        /// true for the same string.
        /// </summary>
        private bool IsTempSensor()
        {
            return string.Equals(SensorType.Substring(0, 3), "LDO") && string.Equals(SensorType.Substring(4, 2), "OX");
        }
    }
}
