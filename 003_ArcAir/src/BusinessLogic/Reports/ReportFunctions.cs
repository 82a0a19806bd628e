/*
 * Fills a Validation object with the display strings a report needs, and picks the template
 * workbook that presents them. FillReportData is the entry point: it resolves the creating and
 * approving users from the database, then branches on the report type to fill user-list,
 * audit-trail or sensor sections. Sensor sections read register values from the ValidationDataList
 * through ReportHelper and write them into fixed-index string arrays on the Validation, so
 * anything that reads those arrays depends on each index. Status registers are turned into text by
 * GetStatusValue and its per-type helpers. The Has...Failed flags are then derived from those
 * texts, so they must run after the arrays they inspect are filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.BusinessLogic.SensorCommunication;
using ArcAir.Common;
using ArcAir.DatabaseLayer;
using ArcAir.Logging;
using ArcAir.Models;
using ArcAir.Models.AuditTrail;
using Arc.Common.Interfaces;
using Quasavel.GMP.ARCLink.ArcFileHandler;
using Serilog;
using static ArcAir.BusinessLogic.Reports.Models.Validation;

namespace ArcAir.BusinessLogic.Reports
{
    /// <summary>
    /// Holds no per-report state apart from its loggers. Every method reads from the
    /// ReportDataParams or Validation it is given and writes its results back into that Validation,
    /// so one instance can serve many reports one after another.
    /// </summary>
    public class ReportFunctions
    {
        /// <summary>
        /// Guards the lazy creation of the shared instance so that concurrent first readers of
        /// Instance do not each build their own.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Stays null until Instance is first read. After that it holds the one shared object for
        /// as long as the type is loaded.
        /// </summary>
        private static ReportFunctions instance;

        /// <summary>
        /// The constructor is public, so callers can still create extra instances beside the shared
        /// one. Each instance gets its own logging adapter for this type.
        /// </summary>
        public ReportFunctions()
        {
            _logging = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        public static ReportFunctions Instance
        {
            get
            {
                lock (instanceLock)
                {
                    // Inside the lock, the null-coalescing assignment creates the object only on
                    // the first call. Every later call returns the stored reference.
                    return instance ?? (instance = new ReportFunctions());
                }
            }
        }

        #region Implementation ILogging

        /// <summary>
        /// Per-instance adapter used for the debug message in CapAtHundred and the mapping warning
        /// in ConvertWarningSetup.
        /// </summary>
        private readonly ILoggingAdapter _logging;

        /// <summary>
        /// Serilog logger used only in the catch blocks of the mapping methods. It is built from
        /// the static Log on first use. With PublicationOnly, threads that race may each run the
        /// factory, but only the first result is stored and handed to every caller.
        /// </summary>
        private static readonly Lazy<ILogger> _reflectionLog = new Lazy<ILogger>(Log.ForContext<ReportFunctions>, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        #endregion

        /// <summary>
        /// Fills every section the report type needs into reportDataParams.Validation. Common
        /// header data comes first: the creator, the creation info and the approver. Then a switch
        /// adds the type-specific sections. The Validation and DbConnection in the params must be
        /// set before the call.
        /// </summary>
        public void FillReportData(ReportDataParams reportDataParams)
        {
            Validation validation = reportDataParams.Validation;

            // Tests FullName as the caller left it, before FetchCreator replaces it below. So the
            // placeholder checked here is whatever an earlier step stored.
            if (validation.FullName != "Deleted User")
            {
                validation.CreatedTimeStampStr = validation.TimeStampStr;
            }

            // FetchCreator must run before FetchCreatedInfo, because FetchCreatedInfo copies
            // FullName into CreatedName. With the two swapped, the creator column would show the
            // previous name.
            FetchCreator(reportDataParams);
            FetchCreatedInfo(reportDataParams);
            FetchApprover(reportDataParams);

            // UserList and AuditTrail read only database lists and skip every sensor section.
            // Every other type, including Configuration and any unlisted value, runs
            // FillSensorReport first and then its own additions.
            switch (reportDataParams.Validation.ReportType)
            {
                case Validation.ValidationType.UserList:
                    FillUserListReport(reportDataParams);
                    break;
                case Validation.ValidationType.AuditTrail:
                    FillAuditTrailReport(reportDataParams);
                    break;
                case Validation.ValidationType.Communication:
                    FillSensorReport(reportDataParams);
                    // Communication reports also show the adapter identity block. ArcWiCalibration
                    // gets the same block through FillArcWiCalibrationReport, which calls
                    // FillSensorInformation itself.
                    FillSensorInformation(reportDataParams);
                    break;
                case Validation.ValidationType.OfflineCorrelation:
                    FillSensorReport(reportDataParams);
                    FillOfflineCorrelationReport(reportDataParams);
                    break;
                case Validation.ValidationType.ArcWiCalibration:
                    FillSensorReport(reportDataParams);
                    FillArcWiCalibrationReport(reportDataParams);
                    break;
                // Configuration shares the default branch, so an unexpected report type still
                // produces a plain sensor report instead of failing here.
                case Validation.ValidationType.Configuration:
                default:
                    FillSensorReport(reportDataParams);
                    break;
            }
        }

        /// <summary>
        /// Resolves the creating user from validation.UserID and fills FullName, User and RoleName.
        /// Ids are compared as strings, so the lookup depends on Id.ToString() producing exactly
        /// the text stored in UserID.
        /// </summary>
        private void FetchCreator(ReportDataParams reportDataParams)
        {
            var validation = reportDataParams.Validation;
            var dbConnection = reportDataParams.DbConnection;
            // Loads the whole user list on each call. FetchApprover and FillAuditTrailReport load
            // it again, so the three lookups may see different data if users change in between.
            validation.User = dbConnection.LoadAllUsers().FirstOrDefault(user => user.Id.ToString() == validation.UserID);
            if (validation.User == null)
            {
                // When no user matches, the creator is shown as the deleted-user placeholder. The
                // method returns before the role lookup, so RoleName keeps any earlier value.
                validation.FullName = "Deleted User";
                return;
            }

            validation.FullName = validation.User.FirstName + " " + validation.User.LastName;
            // Trim is used only for the test. With both name parts empty, the joined text is a
            // single space, which trims to empty, so the login name in UserName is shown instead.
            if (string.IsNullOrEmpty(validation.FullName.Trim()))
            {
                validation.FullName = validation.UserName;
            }

            // Both role ids are turned into strings before comparing, so ids of different numeric
            // types still match when their text agrees. If no role matches, RoleName stays
            // unchanged.
            Role role = dbConnection.LoadRoles().FirstOrDefault(r => r.Id.ToString() == validation.User.RoleId.ToString());
            if (role != null)
            {
                validation.RoleName = role.Name;
            }
        }

        /// <summary>
        /// Copies the creator's timestamp and display name into the Created fields. It depends on
        /// FetchCreator having already set FullName.
        /// </summary>
        private void FetchCreatedInfo(ReportDataParams reportDataParams)
        {
            var validation = reportDataParams.Validation;
            validation.CreatedTimeStampStr = validation.TimeStampStr;
            validation.CreatedName = validation.FullName;
        }

        /// <summary>
        /// Fills ApprovedUserName and ApprovedUserRole from the user whose id text equals
        /// validation.ApprovedBy. With no match, including a null or empty ApprovedBy that matches
        /// no id, both fields keep their earlier values.
        /// </summary>
        private void FetchApprover(ReportDataParams reportDataParams)
        {
            Validation validation = reportDataParams.Validation;
            DatabaseConnection dbConnection = reportDataParams.DbConnection;

            // List.Find returns the first match or null. With duplicate ids, the earliest user in
            // the loaded list wins.
            var approver = dbConnection.LoadAllUsers().Find(u => u.Id.ToString() == validation.ApprovedBy);

            if (approver == null)
            {
                return;
            }

            validation.ApprovedUserName = approver.GetUserFullname();
            Role role = dbConnection.LoadRoles().FirstOrDefault(r => r.Id.ToString() == approver.RoleId.ToString());
            if (role != null)
            {
                validation.ApprovedUserRole = role.Name;
            }
        }

        /// <summary>
        /// Loads the audit events stored for the report, derives the covered time span, resolves a
        /// display user name for each event and hands the list to the template through ReportList.
        /// </summary>
        private void FillAuditTrailReport(ReportDataParams reportDataParams)
        {
            DatabaseConnection dbConnection = reportDataParams.DbConnection;
            Validation validation = reportDataParams.Validation;

            var users = dbConnection.LoadAllUsers();

            // Reads the stored event rows of type ReportEventLog for this report id. The user-list
            // report calls the same generic fetch with false as the second argument.
            var reportEventLogs = dbConnection.FetchReportListBy<ReportEventLog>(validation.ReportId, true);
            // The span is built from the earliest and latest event timestamps, whatever order the
            // rows come in, and joined as "min - max" in UI culture format.
            var maxDateTime = reportEventLogs.Max(e => e.Timestamp);
            var minDateTime = reportEventLogs.Min(e => e.Timestamp);
            var maxDateTimeStr = maxDateTime.ToUiCultureString();
            var minDateTimeStr = minDateTime.ToUiCultureString();
            validation.AuditTrailTimeSpan = minDateTimeStr + " - " + maxDateTimeStr;
            // The hint is fetched before the loop but assigned after it. Nothing in the loop uses
            // it.
            var hint = dbConnection.FetchReportListHintBy(validation.ReportId);

            // Each event gets a UserName in one of three ways. The external-user marker is copied
            // through as is. An empty UserId gets the deleted-user placeholder. Any other id is
            // looked up in the loaded users, and an empty string is used when none matches.
            foreach (var reportEvent in reportEventLogs)
            {
                if (string.Equals(reportEvent.UserId, SensorCommandReceiverHelper.ExternalUserName))
                {
                    reportEvent.UserName = SensorCommandReceiverHelper.ExternalUserName;
                }
                else if (string.IsNullOrEmpty(reportEvent.UserId))
                {
                    reportEvent.UserName = "Deleted User";
                }
                else
                {
                    // Matches the event's UserId against the user's Name, not against the numeric
                    // Id used in FetchCreator.
                    var user = users.Find(u => u.Name == reportEvent.UserId);
                    reportEvent.UserName = user != null ? user.Name : string.Empty;
                }
            }

            validation.AuditTrailHint = hint;
            // ReportList holds plain objects, so the typed list is copied into a List<object> for
            // the template code.
            validation.ReportList = reportEventLogs.ToList<object>();
        }

        /// <summary>
        /// Adds the currently active offline correlation to a configuration report. It reads which
        /// correlation set is active, then fills name, unit, a point count and five display fields
        /// for each of six points.
        /// </summary>
        internal void AddActiveOfflineCorrelationData(ReportDataParams reportDataParams)
        {
            var validation = reportDataParams.Validation;
            var validationDataList = reportDataParams.ValidationDataList;
            // Reads the active-set index at offset 4 of the register. It is a uint and is cast to
            // int for the address arithmetic below.
            uint activeSet = ReportHelper.GetIntValue(validationDataList, Register.DencyteeCalibrationActiveSet, ReportHelper.Source.Sensor, 4);
            // Each correlation set takes 54 addresses after the name base. For example, active set
            // 2 gives a name address of base + 108, and the unit is read 8 further on.
            int address = Register.DefaultOfflineCorrelationNameBase + (int)activeSet * 54;
            validation.CorrelationName = ReportHelper.GetValidationText(validationDataList, address, ReportHelper.Source.Sensor);
            validation.CorrelationUnit = validation.GetUnit(validationDataList, address + 8).Trim();
            // Returns one status flag per correlation point, read from the set's unit address with
            // offset 4. Indices 0 to 5 are used below, so the list must hold at least six entries
            // or the indexing throws.
            var status = OfflineCorrelationReportHelper.GetCorrelationPointsStatus(validationDataList, address + 8, 4);
            // The count is the number of true flags, stored as text. For example, flags
            // T,T,F,T,F,F give "3".
            validation.CorrelationPointsCount = status.Count(b => b).ToString();
            // Point registers start at 10368 and step by Register.OfflineCorrelationPointOffset,
            // so point n (counting from 1) starts at 10368 + (n - 1) * offset.
            int cpBase = 10368;
            validation.CorrelationPoint1 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint1, validation, validationDataList, cpBase, status[0]);
            validation.CorrelationPoint2 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint2, validation, validationDataList, cpBase + Register.OfflineCorrelationPointOffset, status[1]);
            validation.CorrelationPoint3 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint3, validation, validationDataList, cpBase + Register.OfflineCorrelationPointOffset * 2, status[2]);
            validation.CorrelationPoint4 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint4, validation, validationDataList, cpBase + Register.OfflineCorrelationPointOffset * 3, status[3]);
            validation.CorrelationPoint5 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint5, validation, validationDataList, cpBase + Register.OfflineCorrelationPointOffset * 4, status[4]);
            validation.CorrelationPoint6 = new string[5];
            AssignCorrelationPoint(validation.CorrelationPoint6, validation, validationDataList, cpBase + Register.OfflineCorrelationPointOffset * 5, status[5]);
        }

        /// <summary>
        /// Overload used by the active-correlation path: the last argument is a bool flag instead
        /// of an int offset. It fills five slots. Slot 0 is "OK" or "NOK". Slots 1 and 2 hold the
        /// values at address + 288 and + 320. Slots 3 and 4 hold the values at the address itself
        /// and + 32. Each value gets the unit read from the same register at offset 4.
        /// </summary>
        private void AssignCorrelationPoint(string[] dest, Validation validation, List<ValidationData> validationDataList, int address, bool status)
        {
            dest[0] = status ? "OK" : "NOK";
            dest[1] = ReportHelper.GetFloatValue(validationDataList, address + 288, 8, 2) + validation.GetUnit(validationDataList, address + 288, 4);
            dest[2] = ReportHelper.GetFloatValue(validationDataList, address + 320, 8, 2) + validation.GetUnit(validationDataList, address + 320, 4);
            dest[3] = ReportHelper.GetFloatValue(validationDataList, address, 8, 2) + validation.GetUnit(validationDataList, address, 4);
            dest[4] = ReportHelper.GetFloatValue(validationDataList, address + 32, 8, 2) + validation.GetUnit(validationDataList, address + 32, 4);
        }

        /// <summary>
        /// Fills the offline-correlation report from its fixed correlation registers. It uses
        /// six-slot point arrays that also hold a decoded error text. The point count and the
        /// failed flag are computed last, because both read slot 0 of the arrays built here.
        /// </summary>
        internal void FillOfflineCorrelationReport(ReportDataParams reportDataParams)
        {
            var validation = reportDataParams.Validation;
            var validationDataList = reportDataParams.ValidationDataList;
            validation.CorrelationName = ReportHelper.GetValidationText(validationDataList, Register.OfflineCorrelationName, ReportHelper.Source.Sensor);
            // GetUnit's result is trimmed here, while the per-point values below keep the unit
            // exactly as returned.
            validation.CorrelationUnit = validation.GetUnit(validationDataList, Register.OfflineCorrelationUnit).Trim();
            validation.CorrelationPoint1 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint1, validation, validationDataList, 0);
            validation.CorrelationPoint2 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint2, validation, validationDataList, Register.OfflineCorrelationPointOffset);
            validation.CorrelationPoint3 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint3, validation, validationDataList, Register.OfflineCorrelationPointOffset * 2);
            validation.CorrelationPoint4 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint4, validation, validationDataList, Register.OfflineCorrelationPointOffset * 3);
            validation.CorrelationPoint5 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint5, validation, validationDataList, Register.OfflineCorrelationPointOffset * 4);
            validation.CorrelationPoint6 = new string[6];
            AssignCorrelationPoint(validation.CorrelationPoint6, validation, validationDataList, Register.OfflineCorrelationPointOffset * 5);
            // Must follow the six assignments. GetCorrelationPointsCount reads index 0 of each
            // CorrelationPoint array, and an array left null would throw.
            validation.CorrelationPointsCount = GetCorrelationPointsCount(validation);
            GetAcceptableFailedResult(validation);
        }

        /// <summary>
        /// Six-slot overload: the last argument is an int offset added to every Register base, and
        /// each point lies one OfflineCorrelationPointOffset further on. The status text and the
        /// error text both come from the same status register, decoded with two different
        /// StatusTypes.
        /// </summary>
        private void AssignCorrelationPoint(string[] dest, Validation validation, List<ValidationData> validationDataList, int offset)
        {
            // The device argument is the first five characters of SensorType, so SensorType needs
            // at least five characters or Substring throws ArgumentOutOfRangeException.
            dest[0] = GetStatusValue(validationDataList, Register.OfflineCorrelationPointStatus + offset, 0, Validation.StatusType.CorrelationPointStatus, validation.SensorType.Substring(0, 5));
            dest[1] = GetStatusValue(validationDataList, Register.OfflineCorrelationPointStatus + offset, 0, Validation.StatusType.CorrelationPointError, validation.SensorType.Substring(0, 5));
            dest[2] = ReportHelper.GetFloatValue(validationDataList, Register.OfflineCorrelationTransmissionValue + offset, 8, 2) + validation.GetUnit(validationDataList, Register.OfflineCorrelationTransmissionValue + offset, 4);
            dest[3] = ReportHelper.GetFloatValue(validationDataList, Register.OfflineCorrelationReflectionValue + offset, 8, 2) + validation.GetUnit(validationDataList, Register.OfflineCorrelationReflectionValue + offset, 4);
            dest[4] = ReportHelper.GetFloatValue(validationDataList, Register.OfflineCorrelationAssignedValue + offset, 8, 2) + validation.GetUnit(validationDataList, Register.OfflineCorrelationAssignedValue + offset, 4);
            dest[5] = ReportHelper.GetFloatValue(validationDataList, Register.OfflineCorrelationPointTemperature + offset, 8, 2) + validation.GetUnit(validationDataList, Register.OfflineCorrelationPointTemperature + offset, 4);
        }

        /// <summary>
        /// Counts the points whose status text IsCorrelationPointActive accepts and returns the
        /// count as a string, from "0" to "6". Each CorrelationPoint array must already exist with
        /// a non-null slot 0.
        /// </summary>
        private string GetCorrelationPointsCount(Validation validation)
        {
            int count = 0;
            if (IsCorrelationPointActive(validation.CorrelationPoint1[0]))
            {
                count++;
            }

            if (IsCorrelationPointActive(validation.CorrelationPoint2[0]))
            {
                count++;
            }

            if (IsCorrelationPointActive(validation.CorrelationPoint3[0]))
            {
                count++;
            }

            if (IsCorrelationPointActive(validation.CorrelationPoint4[0]))
            {
                count++;
            }

            if (IsCorrelationPointActive(validation.CorrelationPoint5[0]))
            {
                count++;
            }

            if (IsCorrelationPointActive(validation.CorrelationPoint6[0]))
            {
                count++;
            }

            return count.ToString();
        }

        private bool IsCorrelationPointActive(string status)
        {
            // Anything other than "NOK" or the offline inactive status counts as active, including
            // "---" for a missing register and the case-insensitive variants.
            return !status.Equals("NOK", StringComparison.InvariantCultureIgnoreCase) && status != OfflineCorrelationReportHelper.GetStatus(0);
        }

        /// <summary>
        /// Fills the adapter identity block and the calibration results of up to two analog
        /// outputs, then sets HasFailedArcWiCalibration. Results go into a ten-slot array: slots 0
        /// to 4 for odd output numbers and slots 5 to 9 for even ones.
        /// </summary>
        internal void FillArcWiCalibrationReport(ReportDataParams reportDataParams)
        {
            FillSensorInformation(reportDataParams);
            var validation = reportDataParams.Validation;
            var validationDataList = reportDataParams.ValidationDataList;
            // Replaces any AnalogInterface array left by FillSensorReport with a new single-slot
            // array that this method does not fill.
            validation.AnalogInterface = new string[1];
            // The unit is appended to every value and later stripped from missing values, so a
            // missing value appears as "---" rather than "--- mA".
            string unit = " mA";

            // Slots a block does not reach stay null. They are neither the missing marker nor
            // "Failed", so they do not affect the failed flag.
            validation.ArcWiCalibrationData = new string[10];
            // Two slots are examined. A zero output number marks an unused slot, and its
            // block keeps null entries.
            for (int slot = 0; slot < 2; slot++)
            {
                // The slot number is passed as the sub-validation index, so slot 0 and slot 1 read
                // the same register address from two different sub-validations.
                uint outputNumber = ReportHelper.GetUInt16Value(validationDataList, Register.FakeRegisterArcWiAnalogOutputNr, 0, slot);
                if (outputNumber == 0)
                {
                    continue;
                }

                // The parity of the output number picks the block, and the number is halved for
                // display. For example, output 3 is odd and shows "Analog 2" in slots 0 to 4,
                // while output 4 is even and shows "Analog 2" in slots 5 to 9. If both slots have
                // the same parity, the later slot's values replace the earlier ones.
                if ((outputNumber & 0x1) == 0)
                {
                    validation.ArcWiCalibrationData[5] = string.Format("Analog {0}", outputNumber / 2);
                    validation.ArcWiCalibrationData[6] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiSelectedFixedValue, 0, 2, slot) + unit;
                    validation.ArcWiCalibrationData[7] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiPcsValue, 0, 2, slot) + unit;
                    validation.ArcWiCalibrationData[8] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiAcceptableTolerance, 0, 2, slot) + unit;
                    // The pass/fail text compares the values stored 16 and 8 addresses above the
                    // selected-fixed-value register, using the value at that register as the
                    // tolerance.
                    validation.ArcWiCalibrationData[9] = GetArcWiCalibrationResult(validationDataList, Register.FakeRegisterArcWiSelectedFixedValue, slot);
                }
                else
                {
                    validation.ArcWiCalibrationData[0] = string.Format("Analog {0}", (outputNumber + 1) / 2);
                    validation.ArcWiCalibrationData[1] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiSelectedFixedValue, 0, 2, slot) + unit;
                    validation.ArcWiCalibrationData[2] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiPcsValue, 0, 2, slot) + unit;
                    validation.ArcWiCalibrationData[3] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterArcWiAcceptableTolerance, 0, 2, slot) + unit;
                    validation.ArcWiCalibrationData[4] = GetArcWiCalibrationResult(validationDataList, Register.FakeRegisterArcWiSelectedFixedValue, slot);
                }
            }

            // A missing float arrives as "---" and then has " mA" appended. This pass turns every
            // "--- mA" back into the bare marker. Null slots and real values are left alone.
            for (int i = 0; i < validation.ArcWiCalibrationData.Length; i++)
            {
                if (validation.ArcWiCalibrationData[i] == "---" + unit)
                {
                    validation.ArcWiCalibrationData[i] = "---";
                }
            }

            // Only the two result slots feed the flag, so a failure in either output marks the
            // whole report as failed.
            string[] allResultFields = { validation.ArcWiCalibrationData[4], validation.ArcWiCalibrationData[9] };
            validation.HasFailedArcWiCalibration = CheckIsFailed(allResultFields);
        }

        /// <summary>
        /// Fills six adapter identity texts (name, work lot, reference, lot date, serial number and
        /// firmware version) from their registers in that order. A missing register shows whatever
        /// ReportHelper returns for it.
        /// </summary>
        private void FillSensorInformation(ReportDataParams reportDataParams)
        {
            Validation validation = reportDataParams.Validation;
            List<ValidationData> validationDataList = reportDataParams.ValidationDataList;

            validation.ArcWiAdapterInfo = new string[6];
            validation.ArcWiAdapterInfo[0] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterName, ReportHelper.Source.Sensor);
            validation.ArcWiAdapterInfo[1] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterWorkLot, ReportHelper.Source.Sensor);
            validation.ArcWiAdapterInfo[2] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterRef, ReportHelper.Source.Sensor);
            validation.ArcWiAdapterInfo[3] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterLotDate, ReportHelper.Source.Sensor);
            validation.ArcWiAdapterInfo[4] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterSerialNumber, ReportHelper.Source.Sensor);
            validation.ArcWiAdapterInfo[5] = ReportHelper.GetValidationText(validationDataList, Register.ArcWiAdapterFirmwareVersion, ReportHelper.Source.Sensor);
        }

        /// <summary>
        /// Decides pass or fail for one analog output slot. It takes three registers of the same
        /// sub-validation: the reference at valueAddress + 16, the actual value at + 8 and the
        /// tolerance at valueAddress itself.
        /// </summary>
        private string GetArcWiCalibrationResult(List<ValidationData> valList, int valueAddress, int slot)
        {
            var firstData = valList.Find(data => data.Address == valueAddress + 16 && data.Sub == slot);
            var secondData = valList.Find(data => data.Address == valueAddress + 8 && data.Sub == slot);
            var thirdData = valList.Find(data => data.Address == valueAddress && data.Sub == slot);
            // If any of the three lookups finds no value, the result is "---" and no pass or fail
            // decision is made.
            if (firstData.value == null || secondData.value == null || thirdData.value == null)
            {
                return "---";
            }

            // Values are decoded as single-precision floats and converted to decimal for the
            // comparison. A NaN or infinite float makes the decimal conversion throw
            // OverflowException.
            decimal reference = (decimal)GetFloatValue(firstData);
            decimal actual = (decimal)GetFloatValue(secondData);
            decimal tolerance = (decimal)GetFloatValue(thirdData);
            // The boundary counts as a pass. For example, reference 12.0, actual 12.5 and
            // tolerance 0.5 give a difference of exactly 0.5, so the result is "Passed".
            if (Math.Abs(actual - reference) <= tolerance)
            {
                return "Passed";
            }

            return "Failed";
        }

        /// <summary>
        /// Loads the users stored for the report and adds two display fields to each: the role name
        /// and a comma-separated list of process names.
        /// </summary>
        private void FillUserListReport(ReportDataParams reportDataParams)
        {
            DatabaseConnection dbConnection = reportDataParams.DbConnection;
            Validation validation = reportDataParams.Validation;

            List<ReportUser> userListObjs = dbConnection.FetchReportListBy<ReportUser>(validation.ReportId, false);

            List<Role> roleList = reportDataParams.DbConnection.LoadRoles();
            foreach (var user in userListObjs)
            {
                // Roles are matched by the text of their ids. A user whose role is not found keeps
                // whatever RoleName it had.
                var role = roleList.Find(r => r.Id.ToString() == user.RoleId.ToString());
                if (role != null)
                {
                    user.RoleName = role.Name;
                }

                // Appends each process name with a trailing ", ". For example, processes A and B
                // build "A, B, ".
                user.Processes.ForEach(p => user.ProcessNames += p.Name + ", ");
                // Drops the last two characters, turning "A, B, " into "A, B". With no processes
                // and a null ProcessNames, the result is an empty string.
                user.ProcessNames = user.ProcessNames?.Substring(0, user.ProcessNames.Length - 2) ?? string.Empty;
            }
            reportDataParams.Validation.ReportList = userListObjs.ToList<object>();
        }

        /// <summary>
        /// Fills every sensor section of a report from the register list, then the failed flags,
        /// then the extra sections that only some sensor types get. Several steps read arrays that
        /// earlier steps create, so the order of calls below matters.
        /// </summary>
        internal void FillSensorReport(ReportDataParams reportDataParams)
        {
            var validation = reportDataParams.Validation;
            var validationDataList = reportDataParams.ValidationDataList;

            // SensorData is created by FillSensorData further down. A Validation that has already
            // been through this method returns here at once, so its sections are not read a second
            // time.
            if (validation.SensorData != null)
            {
                return;
            }

            // The device code used by the analog, digital-output and parameter sections is the
            // first three characters of the text at register 1032. That text must be at least
            // three characters long or Substring throws.
            string sensorType = ReportHelper.GetValidationText(validationDataList, 1032, ReportHelper.Source.Sensor).Substring(0, 3);

            // Sets the display name of the sensor type before the logo name is converted. Neither
            // step reads any register.
            FillComputedSensorType(validation);
            ReportHelper.ConvertReportLogoName(validation);
            FillFirmwareInformation(validation, validationDataList);
            FillSensorInfo(validation, validationDataList);
            // Creates SensorData. FillInAirVerificationData later overwrites slot 6, so it must
            // run after this call.
            FillSensorData(validation, validationDataList);
            FillDigiCommData(validation, validationDataList);
            FillAnalogOutputs(validation, validationDataList, sensorType);
            FillDigOut1Data(validation, validationDataList, sensorType);
            FillDigOut2Data(validation, validationDataList, sensorType);
            // Creates CommTestData, which FillCommTestFailedResult reads after the section calls.
            FillAnalogInterface(validation, validationDataList);

            // CP1, CP2 and CP6 create the arrays whose slot 0 the calibration failed flags read.
            // CP1 also fills CalibrationDataForSU through CheckCalibrationPointWarnings.
            FillCalibrationDataCP1(validation, validationDataList);
            FillCalibrationDataCP2(validation, validationDataList);
            FillCalibrationDataCP6(validation, validationDataList);
            FillCalibrationDataCoeff(validation, validationDataList);
            FillCalibrationSettings(validation, validationDataList);
            FillSensorStatusDataWeldetix(validation, validationDataList);
            FillParameters(validation, validationDataList, sensorType);
            // FillVerificationData must come before FillInAirVerificationData, which reads and may
            // reset slots of VerificationData1 and VerificationData2.
            FillVerificationData(validation, validationDataList);
            FillVerificationHeader(validation, validationDataList);
            FillUserSpaceData(validation, validationDataList);
            FillSensorStatusData(validation, validationDataList);
            FillMeasurementSettings(validation, validationDataList);
            FillCalibrationStandard(validation, validationDataList);
            FillCalibrationStandardTs2(validation, validationDataList);
            FillCalibrationSettingsTs2(validation, validationDataList);
            FillProductCalibrationData(validation, validationDataList);
            // Creates InAirVerificationData, whose slot 20 FillVerificationFailedResult reads, so
            // it must stay ahead of the flag calls.
            FillInAirVerificationData(validation, validationDataList);

            // The four flag methods only read texts written above. Moving them earlier would throw
            // on null arrays or see unfilled slots.
            FillCalibrationPoint1FailedResult(validation);
            FillVerificationFailedResult(validation);
            FillProductCalibrationFailedResult(validation);
            FillCommTestFailedResult(validation);

            // The sections below depend on the full sensor type string from GetSensorTypeString,
            // not on the three-character device code.
            string deviceName = validation.GetSensorTypeString();
            if (string.Equals(deviceName, ArcWi1InVitro))
            {
                FillMeasurementData(validation, validationDataList);
                FillWeldetixPermittivityCalibration(validation, validationDataList);
                AddWeldetixProductCalibration(validation, validationDataList);
            }

            // VisiFermMilliAmpereData must exist before FillCapHistoryData writes into it.
            // UniversalGMP and UniversalMix pass both this test and the next one, so the array is
            // always created first for them.
            if (string.Equals(deviceName, Universal) || string.Equals(deviceName, UniversalGMP) || string.Equals(deviceName, UniversalMix))
            {
                FillVisiFermMilliAmpereData(validation, validationDataList);
            }

            if (string.Equals(deviceName, UniversalGMP) || string.Equals(deviceName, UniversalMix))
            {
                FillCapHistoryData(validation, validationDataList);
            }

            if (string.Equals(deviceName, Hammi2Co2))
            {
                FillCO2SensorData(validation, validationDataList);
            }

            // The active correlation is added only to configuration reports of this sensor type.
            // Offline-correlation reports fill their correlation fields through
            // FillOfflineCorrelationReport instead.
            if (string.Equals(deviceName, OD600) && reportDataParams.Validation.ReportType == Validation.ValidationType.Configuration)
            {
                AddActiveOfflineCorrelationData(reportDataParams);
            }
        }

        /// <summary>
        /// Decodes two calibration statuses with the two-sensor decoder. Address 10312 is the
        /// point-0 status used by AssignCalibrationPointTs2, and 15008 equals 10312 + 4696, the
        /// set-2 status address in AssignCalibrationPointSetTs2.
        /// </summary>
        private void FillWeldetixPermittivityCalibration(Validation validation, List<ValidationData> validationDataList)
        {
            validation.WeldetixPermittivityCalibration = new string[2];
            validation.WeldetixPermittivityCalibration[0] = GetStatusValue(validationDataList, 15008, 0, Validation.StatusType.CalibrationCp1StatusTs2, validation.SensorType.Substring(0, 5));
            validation.WeldetixPermittivityCalibration[1] = GetStatusValue(validationDataList, 10312, 0, Validation.StatusType.CalibrationCp2StatusTs2, validation.SensorType.Substring(0, 5));
        }

        /// <summary>
        /// Single-use sensors only. For any other sensor the method returns at once and
        /// WeldetixSUProductCalibration keeps its earlier value.
        /// </summary>
        public void AddWeldetixProductCalibration(Validation validation, List<ValidationData> validationDataList)
        {
            if (!validation.IsSingleUse)
            {
                return;
            }

            validation.WeldetixSUProductCalibration = new string[9];
            // Slot 0 decodes the product-calibration point's status. Slots 1 and 2 are value and
            // temperature with units read from offset 4 of the same registers.
            validation.WeldetixSUProductCalibration[0] = GetStatusValue(validationDataList, Register.Hmg2CaliPoint6Status, 0, Validation.StatusType.CalibrationCp6StatusTs2, validation.SensorType.Substring(0, 5));
            validation.WeldetixSUProductCalibration[1] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6Value, 8, 2) + validation.GetUnit(validationDataList, Register.Hmg2CaliPoint6Value, 4);
            validation.WeldetixSUProductCalibration[2] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6Temperature, 8, 2) + validation.GetUnit(validationDataList, Register.Hmg2CaliPoint6Temperature, 4);
            validation.WeldetixSUProductCalibration[3] = ReportHelper.GetIntValueString(validationDataList, Register.Hmg2CaliPoint6NrOfCalibrations, 8);
            validation.WeldetixSUProductCalibration[4] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6OperatingHours, 8, 2);
            // The system time is shown as an integer followed by a dot, in the same way as slot 5
            // of the CP1, CP2 and CP6 arrays.
            validation.WeldetixSUProductCalibration[5] = ReportHelper.GetIntValueString(validationDataList, Register.Hmg2CaliPoint6SystemTime, 8) + ".";

            // The unit of the calibration value is reused for the measured value and both limits,
            // instead of being read from their own registers.
            var unit = validation.GetUnit(validationDataList, Register.Hmg2CaliPoint6Value, 4);
            validation.WeldetixSUProductCalibration[6] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6MeasuredUnit, 8, 2) + unit;
            // Both limits come from one register: the value at offset 0 in slot 7 and the value at
            // offset 4 in slot 8.
            validation.WeldetixSUProductCalibration[7] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6Limits, 0, 2) + unit;
            validation.WeldetixSUProductCalibration[8] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg2CaliPoint6Limits, 4, 2) + unit;
        }

        /// <summary>
        /// Fills the 99-slot CellDensityData array for one sensor type. Slots 7 to 66 come from the
        /// two loops, the rest from single registers. Slots 72 and 81 are never assigned and stay
        /// null.
        /// </summary>
        private void FillMeasurementData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CellDensityData = new string[99];
            validation.CellDensityData[0] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter1Values, 4, 2);
            validation.CellDensityData[1] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter2CurrentUnit, 4, 2) + validation.GetUnit(validationDataList, Register.Parameter2CurrentUnit);
            // Shows "Off" only when the integer text is exactly "0". Any other text gives "On".
            validation.CellDensityData[2] = ReportHelper.GetIntValueString(validationDataList, 41514, 0) == "0" ? "Off" : "On";

            var stopDelay1 = ReportHelper.GetIntValue(validationDataList, 41512, ReportHelper.Source.Sensor);
            // Integer division truncates, so a stored 150 gives "2 min" and values below 60 give
            // "0 min".
            validation.CellDensityData[3] = (stopDelay1 / 60) + " min";

            // The same register is passed to GetLicenceState with 1, 2, 4 and 8. The results fill
            // slots 4, 5, 95 and 98.
            validation.CellDensityData[4] = ReportHelper.GetLicenceState(ReportHelper.GetIntValue(validationDataList, 41576, ReportHelper.Source.Sensor), 1);
            validation.CellDensityData[5] = ReportHelper.GetLicenceState(ReportHelper.GetIntValue(validationDataList, 41576, ReportHelper.Source.Sensor), 2);

            // "On" for any value of 3 or above at offset 4, "Off" below that.
            validation.CellDensityData[6] = ReportHelper.GetIntValue(validationDataList, 41210, ReportHelper.Source.Sensor, 4) >= 3 ? "On" : "Off";

            // Sensor software release
            validation.CellDensityData[67] = ReportHelper.GetIntValueString(validationDataList, 3530, 4);

            // Analog output 1
            validation.CellDensityData[68] = ReportHelper.GetValidationText(validationDataList, 38656, ReportHelper.Source.Sensor);

            //  Analog output 2
            validation.CellDensityData[69] = ReportHelper.GetValidationText(validationDataList, 38784, ReportHelper.Source.Sensor);

            // The unit is read once and appended to slots 70, 71 and 73, taken from offsets 4, 8
            // and 12 of the same register.
            string unitCurrent1 = validation.GetUnit(validationDataList, 38800);
            validation.CellDensityData[70] = ReportHelper.GetFloatValue(validationDataList, 38800, 4, 2) + unitCurrent1;
            validation.CellDensityData[71] = ReportHelper.GetFloatValue(validationDataList, 38800, 8, 2) + unitCurrent1;

            validation.CellDensityData[73] = ReportHelper.GetFloatValue(validationDataList, 38800, 12, 2) + unitCurrent1;

            //  Analog output 3
            validation.CellDensityData[74] = ReportHelper.GetFloatValue(validationDataList, 38808, 12, 2);
            // These four slots take offsets 12, 8, 4 and 0 in that order, so the offset falls as
            // the slot rises. No unit is appended.
            validation.CellDensityData[75] = ReportHelper.GetFloatValue(validationDataList, 38808, 8, 2);
            validation.CellDensityData[76] = ReportHelper.GetFloatValue(validationDataList, 38808, 4, 2);
            validation.CellDensityData[77] = ReportHelper.GetFloatValue(validationDataList, 38808, 0, 2);
            validation.CellDensityData[78] = ReportHelper.GetValidationText(validationDataList, 38816, ReportHelper.Source.Sensor);
            string unitCurrent2 = validation.GetUnit(validationDataList, 38832);
            validation.CellDensityData[79] = ReportHelper.GetFloatValue(validationDataList, 38832, 4, 2) + unitCurrent2;
            validation.CellDensityData[80] = ReportHelper.GetFloatValue(validationDataList, 38832, 8, 2) + unitCurrent2;

            validation.CellDensityData[82] = ReportHelper.GetFloatValue(validationDataList, 38832, 12, 2) + unitCurrent2;
            validation.CellDensityData[83] = ReportHelper.GetFloatValue(validationDataList, 38840, 12, 2);
            validation.CellDensityData[84] = ReportHelper.GetFloatValue(validationDataList, 38840, 8, 2);
            validation.CellDensityData[85] = ReportHelper.GetFloatValue(validationDataList, 38840, 4, 2);
            validation.CellDensityData[86] = ReportHelper.GetFloatValue(validationDataList, 38840, 0, 2);

            // The values fill slots 7 to 36 and the units fill slots 37 to 66, so value n and its
            // unit sit exactly 30 slots apart.
            FillCellDensityStandardValues(validation, validationDataList);
            FillCellDensityStandardUnits(validation, validationDataList);

            // Warning Settings
            uint warningSetup = ReportHelper.GetIntValue(validationDataList, 41228, ReportHelper.Source.Sensor, 4);
            int address = ConvertWarningSetup(warningSetup);
            validation.CellDensityData[87] = address == 0 ? "---" : ReportHelper.GetValidationText(validationDataList, address, ReportHelper.Source.Sensor);

            // Warning and error message
            validation.CellDensityData[88] = ReportHelper.GetValidationText(validationDataList, 1251, ReportHelper.Source.Handheld);
            validation.CellDensityData[89] = ReportHelper.GetValidationText(validationDataList, 1252, ReportHelper.Source.Handheld);

            // Warning limit
            validation.CellDensityData[90] = address == 0 ? "---" : ReportHelper.GetIntValueString(validationDataList, address + 16, 0);

            // Control value and limit
            validation.CellDensityData[91] = ReportHelper.GetValidationText(validationDataList, 42006, ReportHelper.Source.Sensor);
            // Reuses the warning-setup table for the control parameter limits, so an unexpected
            // value here also logs a "WarningSetup" warning.
            int controlParamLimits = ConvertWarningSetup(ReportHelper.GetIntValue(validationDataList, 42004, ReportHelper.Source.Sensor));
            validation.CellDensityData[92] = controlParamLimits == 0 ? "---" : ReportHelper.GetValidationText(validationDataList, controlParamLimits, ReportHelper.Source.Sensor);
            validation.CellDensityData[93] = ConvertControlParam(ReportHelper.GetIntValue(validationDataList, 42014, ReportHelper.Source.Sensor));

            // Calibration Settings
            FillCalibrationSetting(validation, validationDataList);

            validation.CellDensityData[95] = ReportHelper.GetLicenceState(ReportHelper.GetIntValue(validationDataList, 41576, ReportHelper.Source.Sensor), 4);

            validation.CellDensityData[96] = ReportHelper.GetIntValueString(validationDataList, 41282, 4);

            validation.CellDensityData[97] = ConvertAnalogOutput3Filter(validationDataList);
            validation.CellDensityData[98] = ReportHelper.GetLicenceState(ReportHelper.GetIntValue(validationDataList, 41576, ReportHelper.Source.Sensor), 8);
        }

        /// <summary>
        /// Maps the filter type of analog output 3 to a label. Only 0, 1 and 2 have labels, and
        /// anything else shows "---".
        /// </summary>
        private string ConvertAnalogOutput3Filter(List<ValidationData> validationDataList)
        {
            uint filterType = ReportHelper.GetIntValue(validationDataList, 41516, ReportHelper.Source.Sensor);
            switch (filterType)
            {
                case 0:
                    return "Normal (real)";
                case 1:
                    return "Better (averaged)";
                case 2:
                    return "Best (averaged+trend)";
                default:
                    return "---";
            }
        }

        /// <summary>
        /// Reads the same register at offset 0 and at offset 4 and writes slot 94.
        /// "ProductCalibration" needs 1 and 5, "Reserved" needs 10 and 5, and every other pair
        /// shows "---".
        /// </summary>
        private void FillCalibrationSetting(Validation validation, List<ValidationData> validationDataList)
        {
            uint polynomialUsage = ReportHelper.GetIntValue(validationDataList, 41508, ReportHelper.Source.Sensor);
            uint activeFuncUsage = ReportHelper.GetIntValue(validationDataList, 41508, ReportHelper.Source.Sensor, 4);
            if (polynomialUsage == 1u && activeFuncUsage == 5u)
                validation.CellDensityData[94] = "ProductCalibration";
            else if (polynomialUsage == 10u && activeFuncUsage == 5u)
                validation.CellDensityData[94] = "Reserved";
            else
                validation.CellDensityData[94] = "---";
        }

        // Converts stored info to register value to retrieve warning setup
        private int ConvertWarningSetup(uint value)
        {
            // Setups 0 to 5 map to addresses 24 apart, 41648 + 24 * value, so setup 3 gives 41720.
            // Any other value logs a warning and returns 0. The switch cannot throw, so the catch
            // only sees failures from the logging call, and the bare throw keeps the original
            // stack.
            try
            {
                switch (value)
                {
                    case 0:
                        return 41648;
                    case 1:
                        return 41672;
                    case 2:
                        return 41696;
                    case 3:
                        return 41720;
                    case 4:
                        return 41744;
                    case 5:
                        return 41768;
                    default:
                        _logging.Warning("Mapping problem. WarningSetup {@Value} not expected.", value);
                        return 0;
                }
            }
            catch (Exception e)
            {
                string error = "Internal mapping problem. WarningSetup {Value} not expected.";
                _reflectionLog.Value.Warning(e, error, value);
                throw;
            }
        }

        /// <summary>
        /// Thirty values, two addresses apart, are read at offset 0 into slots 7 to 36. For
        /// example, i = 29 reads 41868 + 58 = 41926 into slot 36.
        /// </summary>
        private void FillCellDensityStandardValues(Validation validation, List<ValidationData> validationDataList)
        {
            int baseAddress = 41868;
            for (int i = 0; i <= 29; i++)
            {
                int address = baseAddress + (i * 2);
                validation.CellDensityData[7 + i] = ReportHelper.GetFloatValue(validationDataList, address, 0, 2);
            }
        }

        /// <summary>
        /// Thirty units, six addresses apart, fill slots 37 to 66. For example, i = 29 reads 40998
        /// + 174 = 41172 into slot 66.
        /// </summary>
        private void FillCellDensityStandardUnits(Validation validation, List<ValidationData> validationDataList)
        {
            int baseAddress = 40998;
            for (int i = 0; i <= 29; i++)
            {
                int address = baseAddress + (i * 6);
                validation.CellDensityData[37 + i] = validation.GetUnit(validationDataList, address);
            }
        }

        /// <summary>
        /// Turns the first three characters of SensorType into a display name. A type shorter than
        /// three characters is shown unchanged, and an unmatched prefix gives an empty string.
        /// </summary>
        private void FillComputedSensorType(Validation validation)
        {
            if (validation.SensorType.Length < 3)
            {
                validation.SensorTypeDisp = validation.SensorType;
                return;
            }

            var first3CharsOfDeviceName = validation.SensorType.Substring(0, 3);
            switch (first3CharsOfDeviceName)
            {
                case ArcWi1InVitro:
                    validation.SensorTypeDisp = "ArcWi1 InVitro";
                    break;
                case Hammi2Co2:
                    validation.SensorTypeDisp = "Hammi2 CO2";
                    break;
                case Hammi2X:
                    validation.SensorTypeDisp = "Hammi2";
                    break;
                case Universal:
                    validation.SensorTypeDisp = "Universal";
                    break;
                case OD600:
                    validation.SensorTypeDisp = "OD600";
                    break;
                case HammiX:
                    validation.SensorTypeDisp = "Hammi";
                    break;
                case UniversalMix:
                    validation.SensorTypeDisp = "Universal MIX";
                    break;
                case UniversalGMP:
                    validation.SensorTypeDisp = "Universal GMP";
                    break;
                default:
                    validation.SensorTypeDisp = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Fills eight slots for each of 12 standards, 16 addresses apart. The first register's
        /// offsets 0, 4, 8 and 12 go to slots 0 to 3 with two decimals. The register 8 addresses on
        /// goes to slots 7 down to 4 with ten decimals. For example, standard 2 uses slots 16 to
        /// 23.
        /// </summary>
        private void FillCalibrationStandard(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CaliStandard = new string[96];
            int standard1 = 0x2540;
            for (int i = 0; i < 12; i++)
            {
                validation.CaliStandard[(i * 8) + 0] = ReportHelper.GetFloatValue(validationDataList, standard1 + (i * 16), 0, 2);
                validation.CaliStandard[(i * 8) + 1] = ReportHelper.GetFloatValue(validationDataList, standard1 + (i * 16), 4, 2);
                validation.CaliStandard[(i * 8) + 2] = ReportHelper.GetFloatValue(validationDataList, standard1 + (i * 16), 8, 2);
                validation.CaliStandard[(i * 8) + 3] = ReportHelper.GetFloatValue(validationDataList, standard1 + (i * 16), 12, 2);

                validation.CaliStandard[(i * 8) + 7] = ReportHelper.GetFloatValue(validationDataList, standard1 + 8 + (i * 16), 0, 10);
                validation.CaliStandard[(i * 8) + 6] = ReportHelper.GetFloatValue(validationDataList, standard1 + 8 + (i * 16), 4, 10);
                validation.CaliStandard[(i * 8) + 5] = ReportHelper.GetFloatValue(validationDataList, standard1 + 8 + (i * 16), 8, 10);
                validation.CaliStandard[(i * 8) + 4] = ReportHelper.GetFloatValue(validationDataList, standard1 + 8 + (i * 16), 12, 10);
            }
        }

        /// <summary>
        /// Same eight-slot layout as FillCalibrationStandard, but 32 addresses apart per standard.
        /// Slot 0 is the standard's name text. The register at +16 gives offsets 4, 8 and 12 to
        /// slots 1 to 3, skipping offset 0. The register at +24 fills slots 7 down to 4 with ten
        /// decimals.
        /// </summary>
        private void FillCalibrationStandardTs2(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CaliStandardTs2 = new string[96];
            var standard1 = Register.Standard1Name;
            for (var i = 0; i < 12; i++)
            {
                validation.CaliStandardTs2[i * 8] = ReportHelper.GetValidationText(validationDataList, standard1 + i * 32, ReportHelper.Source.Sensor);
                validation.CaliStandardTs2[i * 8 + 1] = ReportHelper.GetFloatValue(validationDataList, standard1 + 16 + i * 32, 4, 2);
                validation.CaliStandardTs2[i * 8 + 2] = ReportHelper.GetFloatValue(validationDataList, standard1 + 16 + i * 32, 8, 2);
                validation.CaliStandardTs2[i * 8 + 3] = ReportHelper.GetFloatValue(validationDataList, standard1 + 16 + i * 32, 12, 2);
                validation.CaliStandardTs2[i * 8 + 7] = ReportHelper.GetFloatValue(validationDataList, standard1 + 24 + i * 32, 0, 10);
                validation.CaliStandardTs2[i * 8 + 6] = ReportHelper.GetFloatValue(validationDataList, standard1 + 24 + i * 32, 4, 10);
                validation.CaliStandardTs2[i * 8 + 5] = ReportHelper.GetFloatValue(validationDataList, standard1 + 24 + i * 32, 8, 10);
                validation.CaliStandardTs2[i * 8 + 4] = ReportHelper.GetFloatValue(validationDataList, standard1 + 24 + i * 32, 12, 10);
            }
        }

        /// <summary>
        /// Shows the name of the selected standard set. Sets are 12 addresses apart from 38656, so
        /// index 2 reads the text at 38680.
        /// </summary>
        private void FillCalibrationSettingsTs2(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CaliSettingsTs2 = new string[1];
            var index = ReportHelper.GetIndexValue(validationDataList, Register.CurrentStandardSet, ReportHelper.Source.Sensor);
            validation.CaliSettingsTs2[0] = ReportHelper.GetValidationText(validationDataList, 38656 + (index * 12), ReportHelper.Source.Sensor);
        }

        /// <summary>
        /// Slot 1 puts a space between value and unit, while the other slots append the unit
        /// straight after the number.
        /// </summary>
        private void FillMeasurementSettings(Validation validation, List<ValidationData> validationDataList)
        {
            validation.MeasurementSettings = new string[6];
            validation.MeasurementSettings[0] = validation.GetUnit(validationDataList, 2410);
            validation.MeasurementSettings[1] = ReportHelper.GetFloatValue(validationDataList, 2410, 4, 2) + " " + validation.GetUnit(validationDataList, 2410);
            validation.MeasurementSettings[2] = ReportHelper.GetIntValueString(validationDataList, Register.SensorParameter9, 4) + validation.GetUnit(validationDataList, Register.SensorParameter9);
            validation.MeasurementSettings[3] = ReportHelper.GetIntValueString(validationDataList, 3466, 4);
            validation.MeasurementSettings[4] = validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits);
            validation.MeasurementSettings[5] = ReportHelper.GetIntValueString(validationDataList, 3456, 4) + validation.GetUnit(validationDataList, 3456);
        }

        /// <summary>
        /// Reads 28 user-space texts, eight addresses apart, from 1536 up to 1752.
        /// </summary>
        private void FillUserSpaceData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.UserSpaceData = new string[28];
            for (int i = 0; i < 28; i++)
            {
                validation.UserSpaceData[i] = ReportHelper.GetValidationText(validationDataList, 1536 + i * 8, ReportHelper.Source.Sensor);
            }
        }

        /// <summary>
        /// Only sensors whose type starts with Hammi2Co2 get a header. For all others
        /// VerificationHeader is left unchanged.
        /// </summary>
        private void FillVerificationHeader(Validation validation, List<ValidationData> validationDataList)
        {
            if (validation.SensorType.Substring(0, 3) != Hammi2Co2)
            {
                return;
            }

            validation.VerificationHeader = new string[2];
            string sensor1Value = ReportHelper.GetFloatValue(validationDataList, 1281, 0, 2);
            // The first sensor's label depends on IsLDOSensor. The second label is fixed as CO2.
            string sensorDisplay1 = validation.IsLDOSensor() ? "LDO" : "DR";
            string sensorDisplay2 = "CO2";
            // If first sensor is disabled then shows always the CO2 first
            if (sensor1Value != "0")
            {
                validation.VerificationHeader[0] = sensorDisplay1;
                validation.VerificationHeader[1] = sensorDisplay2;
            }
            else
            {
                validation.VerificationHeader[0] = sensorDisplay2;
                validation.VerificationHeader[1] = sensorDisplay1;
            }

            // The second sensor's value is read from sub-validation 1 of the same register. "0"
            // puts the CO2 label in column 1, "---" leaves the order set above, and any other
            // value puts the first label there. For example, first "0" and second "3.20" gives CO2
            // then LDO or DR.
            string sensor2Value = ReportHelper.GetFloatValue(validationDataList, 1281, 0, 2, 1);
            if (sensor2Value == "0")
            {
                validation.VerificationHeader[1] = sensorDisplay2;
                return;
            }

            if (sensor2Value != "---")
            {
                validation.VerificationHeader[1] = sensorDisplay1;
            }
        }

        /// <summary>
        /// Slots 0 to 7 hold float parameters with units, 32 addresses apart. Slots 8 to 15 hold
        /// integer parameters from SensorParameter9 onward, at the same spacing. The two capped
        /// slots and the parameter label are handled afterwards.
        /// </summary>
        private void FillParameters(Validation validation, List<ValidationData> validationDataList, string sensorType)
        {
            validation.Parameter = new string[16];
            for (int i = 0; i < 8; i++)
            {
                validation.Parameter[i] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter1Values + (i * 32), 4, 2) + validation.GetUnit(validationDataList, Register.Parameter1Values + (i * 32));
            }

            for (var i = 8; i < 16; i++)
            {
                validation.Parameter[i] = ReportHelper.GetIntValueString(validationDataList, Register.SensorParameter9 + ((i - 8) * 32), 4);
                // The unit is appended unless it trims to "#". Slot 12 also gets " g" after any
                // unit.
                if (validation.GetUnit(validationDataList, Register.SensorParameter9 + ((i - 8) * 32)).Trim() != "#")
                {
                    validation.Parameter[i] += validation.GetUnit(validationDataList, Register.SensorParameter9 + ((i - 8) * 32));
                }

                if (i == 12)
                {
                    validation.Parameter[i] += " g";
                }
            }

            // Slots 8 and 9 are capped after the units are appended. A slot that already carries a
            // unit fails int.Parse and keeps its text.
            CapAtHundred(validation, 8);
            CapAtHundred(validation, 9);
            FillParameterText(validation, sensorType);
        }

        /// <summary>
        /// Only slot 10 of the new 11-slot ParameterText is set. For the Universal device code,
        /// parameter slot 10 is replaced by slot 11 and labelled "P1". All other devices keep slot
        /// 10 and get "P2".
        /// </summary>
        private void FillParameterText(Validation validation, string sensorType)
        {
            validation.ParameterText = new string[11];
            if (sensorType == Universal)
            {
                validation.Parameter[10] = validation.Parameter[11];
                validation.ParameterText[10] = "P1";
                return;
            }

            validation.ParameterText[10] = "P2";
        }

        /// <summary>
        /// A plain integer above 100 is replaced by "&gt; 100". For example "150" becomes "&gt;
        /// 100", while "150%", "---" or null fail to parse, are logged at debug level and stay as
        /// they were.
        /// </summary>
        private void CapAtHundred(Validation validation, int index)
        {
            try
            {
                if (int.Parse(validation.Parameter[index]) > 100)
                {
                    validation.Parameter[index] = "> 100";
                }
            }
            catch (Exception e)
            {
                _logging.Debug(e.Message);
            }
        }

        /// <summary>
        /// Fills the handheld calibration texts and the calibration settings: three names, twelve
        /// point states and the point count.
        /// </summary>
        private void FillCalibrationSettings(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CalibrationDataHandheld = new string[2];
            // Reads sub-validation 0 and falls back to sub 1 when sub 0 is absent. A null result
            // becomes the missing-register marker.
            validation.CalibrationDataHandheld[0] = GetHandheldValidationText(validationDataList, 768) ?? ReportHelper.MissingRegisterDisplay;
            validation.CalibrationDataHandheld[1] = GetHandheldValidationText(validationDataList, 769) ?? ReportHelper.MissingRegisterDisplay;

            validation.CaliSettings = new string[16];
            validation.CaliSettings[0] = ReportHelper.GetValidationText(validationDataList, 9504, ReportHelper.Source.Sensor);
            validation.CaliSettings[1] = ReportHelper.GetValidationText(validationDataList, 9512, ReportHelper.Source.Sensor);
            validation.CaliSettings[2] = ReportHelper.GetValidationText(validationDataList, 9520, ReportHelper.Source.Sensor);

            // Slot 15 says "2 points" only when the stored count is exactly 2. Any other value,
            // including a missing register, says "1 point".
            var twoCalibrationPoints = ReportHelper.GetIntValue(validationDataList, Register.Parameter10AmountOfCalibrationPoints, ReportHelper.Source.Sensor, 4) == 2;
            validation.CaliSettings[15] = twoCalibrationPoints ? "2 points" : "1 point";

            // Bit i + 16 marks point i as disabled and bit i marks it as standard. Both give
            // "Disabled,Standard" and neither gives "---". For example, 0x00010003 gives
            // "Disabled,Standard" for point 0, "Standard" for point 1 and "---" for point 2.
            uint pointState = ReportHelper.GetIntValue(validationDataList, 9530, ReportHelper.Source.Sensor);
            for (int i = 0; i < 12; i++)
            {
                if ((pointState & (1 << (16 + i))) > 0)
                {
                    validation.CaliSettings[i + 3] = "Disabled";
                }

                if ((pointState & (1 << i)) > 0)
                {
                    if (validation.CaliSettings[i + 3] != null)
                    {
                        validation.CaliSettings[i + 3] += ",";
                    }

                    validation.CaliSettings[i + 3] += "Standard";
                }

                if (validation.CaliSettings[i + 3] == null)
                {
                    validation.CaliSettings[i + 3] = "---";
                }
            }
        }

        /// <summary>
        /// Fills twelve calibration coefficients and a second set for two-sensor devices whose
        /// length and layout depend on the sensor type. The unit texts and decimal places are
        /// chosen first from the type.
        /// </summary>
        private void FillCalibrationDataCoeff(Validation validation, List<ValidationData> validationDataList)
        {
            // Types starting with ArcWi1InVitro or Hammi2Co2 show a bare "%". Others show "
            // <measurement unit>/%".
            string unit1 = validation.SensorType.StartsWith(ArcWi1InVitro) || validation.SensorType.StartsWith(Hammi2Co2) ? "%" : " " + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits) + "/%";

            // Types starting with HammiX show slot 1 with four decimals, all others with two.
            int unit1DecimalPlaces = validation.SensorType.StartsWith(HammiX) ? 4 : 2;
            validation.CalibrationDataCoeff = new string[12];
            var isInVitroSensor = validation.GetSensorTypeString() == ArcWi1InVitro;
            var is2PointSensor = validation.GetSensorTypeString() == OD600;
            var isCo2Sensor = validation.GetSensorTypeString() == Hammi2Co2;
            var isMixSensor = validation.GetSensorTypeString() == UniversalMix;

            // unitDisplay is appended only to slot 2 of the second set. In-vitro and two-point
            // types use "%", CO2 uses "mg/l", MIX uses "mS/cm", and the rest use the measurement
            // unit followed by "/mg/l".
            string unitDisplay;
            if (isInVitroSensor || is2PointSensor)
            {
                unitDisplay = "%";
            }
            else if (isCo2Sensor)
            {
                unitDisplay = "mg/l";
            }
            else if (isMixSensor)
            {
                unitDisplay = "mS/cm";
            }
            else
            {
                unitDisplay = validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits) + "/mg/l";
            }

            var useTwoPoints = IsTwoPointCalibration(validation, validationDataList);
            validation.CalibrationDataCoeff[0] = ReportHelper.GetFloatValue(validationDataList, 5448, 0, 2);
            validation.CalibrationDataCoeff[1] = ReportHelper.GetFloatValue(validationDataList, 5448, 4, unit1DecimalPlaces);
            validation.CalibrationDataCoeff[2] = ReportHelper.GetFloatValue(validationDataList, 5128, 0, 2) + unit1;
            validation.CalibrationDataCoeff[3] = ReportHelper.GetFloatValue(validationDataList, 5128, 4, 2);
            validation.CalibrationDataCoeff[4] = ReportHelper.GetFloatValue(validationDataList, 5480, 0, 2);
            validation.CalibrationDataCoeff[5] = ReportHelper.GetFloatValue(validationDataList, 5480, 4, 2);
            validation.CalibrationDataCoeff[6] = ReportHelper.GetFloatValue(validationDataList, 5480, 8, 2);
            validation.CalibrationDataCoeff[7] = ReportHelper.GetFloatValue(validationDataList, 5480, 12, 2);
            validation.CalibrationDataCoeff[8] = ReportHelper.GetFloatValue(validationDataList, 5504, 0, 2);
            validation.CalibrationDataCoeff[9] = ReportHelper.GetFloatValue(validationDataList, 5504, 4, 2);
            // Slots 10 and 11 hold second-point coefficients and show the missing-register marker
            // when IsTwoPointCalibration is false.
            validation.CalibrationDataCoeff[10] = useTwoPoints ? ReportHelper.GetFloatValue(validationDataList, 5454, 0, 2) : ReportHelper.MissingRegisterDisplay;
            validation.CalibrationDataCoeff[11] = useTwoPoints ? ReportHelper.GetFloatValue(validationDataList, 5454, 4, 2) : ReportHelper.MissingRegisterDisplay;

            // MIX sensors get eight slots, with units on every temperature-style register. Other
            // types get nine slots, where slots 1, 5 and 7 carry no unit and slot 6 reads 14736
            // before slot 7 reads 14704.
            if (validation.GetSensorTypeString() == UniversalMix)
            {
                validation.CalibrationDataCoeff_TS2 = new string[8];
                validation.CalibrationDataCoeff_TS2[0] = ReportHelper.GetFloatValue(validationDataList, 14640, 8, 2) + validation.GetUnit(validationDataList, 14640, 4);
                validation.CalibrationDataCoeff_TS2[1] = ReportHelper.GetFloatValue(validationDataList, 14672, 8, 2) + validation.GetUnit(validationDataList, 14672, 4);
                validation.CalibrationDataCoeff_TS2[2] = ReportHelper.GetFloatValue(validationDataList, 10278, 0, 2) + unitDisplay;
                validation.CalibrationDataCoeff_TS2[3] = ReportHelper.GetFloatValue(validationDataList, 10278, 4, 2) + " %";
                validation.CalibrationDataCoeff_TS2[4] = ReportHelper.GetFloatValue(validationDataList, 14640, 8, 2) + validation.GetUnit(validationDataList, 14640, 4);
                validation.CalibrationDataCoeff_TS2[5] = ReportHelper.GetFloatValue(validationDataList, 14672, 8, 2) + validation.GetUnit(validationDataList, 14672, 4);
                validation.CalibrationDataCoeff_TS2[6] = ReportHelper.GetFloatValue(validationDataList, 14704, 8, 2) + validation.GetUnit(validationDataList, 14704, 4);
                validation.CalibrationDataCoeff_TS2[7] = ReportHelper.GetFloatValue(validationDataList, 14736, 8, 2) + validation.GetUnit(validationDataList, 14736, 4);
            }
            else
            {
                validation.CalibrationDataCoeff_TS2 = new string[9];
                validation.CalibrationDataCoeff_TS2[0] = ReportHelper.GetFloatValue(validationDataList, 14640, 8, 2) + validation.GetUnit(validationDataList, 14640, 4);
                validation.CalibrationDataCoeff_TS2[1] = ReportHelper.GetFloatValue(validationDataList, 14672, 8, 2);
                validation.CalibrationDataCoeff_TS2[2] = ReportHelper.GetFloatValue(validationDataList, 10278, 0, 2) + unitDisplay;
                validation.CalibrationDataCoeff_TS2[3] = ReportHelper.GetFloatValue(validationDataList, 10278, 4, 2) + " %";
                validation.CalibrationDataCoeff_TS2[4] = ReportHelper.GetFloatValue(validationDataList, 14640, 8, 2) + validation.GetUnit(validationDataList, 14640, 4);
                validation.CalibrationDataCoeff_TS2[5] = ReportHelper.GetFloatValue(validationDataList, 14672, 8, 2);
                validation.CalibrationDataCoeff_TS2[6] = ReportHelper.GetFloatValue(validationDataList, 14736, 8, 2) + validation.GetUnit(validationDataList, 14736, 4);
                validation.CalibrationDataCoeff_TS2[7] = ReportHelper.GetFloatValue(validationDataList, 14704, 8, 2);
                validation.CalibrationDataCoeff_TS2[8] = ReportHelper.GetFloatValue(validationDataList, 14768, 8, 2) + validation.GetUnit(validationDataList, 14768, 4);
            }
        }

        /// <summary>
        /// Also fills CalibrationDataForSU first through CheckCalibrationPointWarnings. The device
        /// code here is the first three characters of SensorType, while the two-sensor array below
        /// uses five.
        /// </summary>
        private void FillCalibrationDataCP1(Validation validation, List<ValidationData> validationDataList)
        {
            CheckCalibrationPointWarnings(validation, validationDataList);
            validation.CalibrationDataCP1 = new string[12];
            validation.CalibrationDataCP1[0] = GetStatusValue(validationDataList, 5158, 0, Validation.StatusType.CalibrationCp1Status, validation.SensorType.Substring(0, 3));
            validation.CalibrationDataCP1[1] = ReportHelper.GetFloatValue(validationDataList, 5158, 8, 2) + validation.GetUnit(validationDataList, 5158, 4);
            validation.CalibrationDataCP1[2] = ReportHelper.GetFloatValue(validationDataList, 5164, 4, 2) + validation.GetUnit(validationDataList, 5164);
            validation.CalibrationDataCP1[3] = ReportHelper.GetIntValueString(validationDataList, 5164, 8);
            // The temperature unit is fixed as "°C" instead of being read from the register, and
            // slot 5 ends in a dot after the integer.
            validation.CalibrationDataCP1[4] = ReportHelper.GetFloatValue(validationDataList, 5164, 12, 2) + "°C";
            validation.CalibrationDataCP1[5] = ReportHelper.GetIntValueString(validationDataList, 5182, 0) + ".";
            validation.CalibrationDataCP1[6] = ReportHelper.GetFloatValue(validationDataList, 5172, 4, 2) + validation.GetUnit(validationDataList, 5172);
            validation.CalibrationDataCP1[7] = ReportHelper.GetFloatValue(validationDataList, 5172, 12, 2) + validation.GetUnit(validationDataList, 5172, 8);
            validation.CalibrationDataCP1[8] = ReportHelper.GetFloatValue(validationDataList, 5520, 0, 2);
            validation.CalibrationDataCP1[9] = ReportHelper.GetFloatValue(validationDataList, 5520, 4, 2);
            validation.CalibrationDataCP1[10] = ReportHelper.GetFloatValue(validationDataList, 5520, 8, 2);
            validation.CalibrationDataCP1[11] = ReportHelper.GetFloatValue(validationDataList, 5180, 0, 2) + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits);

            // Point 0 of the two-sensor layout uses the 14-slot block at the base addresses of
            // AssignCalibrationPointTs2.
            validation.CalibrationDataCP1_TS2 = new string[14];
            AssignCalibrationPointTs2(validation.CalibrationDataCP1_TS2, 0, validation, validationDataList);
        }

        /// <summary>
        /// The first-sensor CP2 array is filled only for two-point calibrations; otherwise all 12
        /// slots show the missing-register marker. Points 1 to 4 of the two-sensor layout are
        /// filled in every case, with a layout that depends on the type.
        /// </summary>
        private void FillCalibrationDataCP2(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CalibrationDataCP2 = new string[12];
            if (!IsTwoPointCalibration(validation, validationDataList))
            {
                for (int i = 0; i < validation.CalibrationDataCP2.Length; i++)
                {
                    validation.CalibrationDataCP2[i] = ReportHelper.MissingRegisterDisplay;
                }
            }
            else
            {
                // Reads the CP2 status with the CP2 status type, which makes
                // GetCalibrationPointStatus take its bits from the second byte.
                validation.CalibrationDataCP2[0] = GetStatusValue(validationDataList, 5190, 0, Validation.StatusType.CalibrationCp2Status, validation.SensorType.Substring(0, 3));
                validation.CalibrationDataCP2[1] = ReportHelper.GetFloatValue(validationDataList, 5190, 8, 2) + validation.GetUnit(validationDataList, 5190, 4);
                validation.CalibrationDataCP2[2] = ReportHelper.GetFloatValue(validationDataList, 5196, 4, 2) + validation.GetUnit(validationDataList, 5196);
                validation.CalibrationDataCP2[3] = ReportHelper.GetIntValueString(validationDataList, 5196, 8);
                validation.CalibrationDataCP2[4] = ReportHelper.GetFloatValue(validationDataList, 5196, 12, 2) + "°C";
                validation.CalibrationDataCP2[5] = ReportHelper.GetIntValueString(validationDataList, 5214, 0) + ".";
                validation.CalibrationDataCP2[6] = ReportHelper.GetFloatValue(validationDataList, 5204, 4, 2) + validation.GetUnit(validationDataList, 5204);
                validation.CalibrationDataCP2[7] = ReportHelper.GetFloatValue(validationDataList, 5204, 12, 2) + validation.GetUnit(validationDataList, 5204, 8);
                validation.CalibrationDataCP2[8] = ReportHelper.GetFloatValue(validationDataList, 5528, 0, 2);
                validation.CalibrationDataCP2[9] = ReportHelper.GetFloatValue(validationDataList, 5528, 4, 2);
                validation.CalibrationDataCP2[10] = ReportHelper.GetFloatValue(validationDataList, 5528, 8, 2);
                validation.CalibrationDataCP2[11] = ReportHelper.GetFloatValue(validationDataList, 5212, 0, 2) + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits);
            }

            // MIX sensors use the 11-slot set layout, where set 1 starts 720 addresses up and
            // later sets are 4696 apart. Other types use the 14-slot point layout with a fixed 720
            // stride.
            if (validation.GetSensorTypeString() == UniversalMix)
            {
                validation.CalibrationDataCP2_TS2 = new string[11];
                AssignCalibrationPointSetTs2(validation.CalibrationDataCP2_TS2, 1, validation, validationDataList);
                validation.CalibrationDataCP3_TS2 = new string[11];
                AssignCalibrationPointSetTs2(validation.CalibrationDataCP3_TS2, 2, validation, validationDataList);
                validation.CalibrationDataCP4_TS2 = new string[11];
                AssignCalibrationPointSetTs2(validation.CalibrationDataCP4_TS2, 3, validation, validationDataList);
                validation.CalibrationDataCP5_TS2 = new string[11];
                AssignCalibrationPointSetTs2(validation.CalibrationDataCP5_TS2, 4, validation, validationDataList);
            }
            else
            {
                validation.CalibrationDataCP2_TS2 = new string[14];
                AssignCalibrationPointTs2(validation.CalibrationDataCP2_TS2, 1, validation, validationDataList);
                validation.CalibrationDataCP3_TS2 = new string[14];
                AssignCalibrationPointTs2(validation.CalibrationDataCP3_TS2, 2, validation, validationDataList);
                validation.CalibrationDataCP4_TS2 = new string[14];
                AssignCalibrationPointTs2(validation.CalibrationDataCP4_TS2, 3, validation, validationDataList);
                validation.CalibrationDataCP5_TS2 = new string[14];
                AssignCalibrationPointTs2(validation.CalibrationDataCP5_TS2, 4, validation, validationDataList);
            }
        }

        /// <summary>
        /// The first-sensor product-calibration point and its two-sensor counterpart are filled in
        /// separate arrays. Slot 0 of each feeds HasFailedProductCalibration.
        /// </summary>
        private void FillCalibrationDataCP6(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CalibrationDataCP6 = new string[13];
            validation.CalibrationDataCP6[0] = GetStatusValue(validationDataList, 5318, 0, Validation.StatusType.CalibrationCp6Status, validation.SensorType.Substring(0, 3));
            validation.CalibrationDataCP6[1] = ReportHelper.GetFloatValue(validationDataList, 5318, 8, 2) + validation.GetUnit(validationDataList, 5318, 4);
            validation.CalibrationDataCP6[2] = ReportHelper.GetFloatValue(validationDataList, 5324, 4, 2) + validation.GetUnit(validationDataList, 5324);
            validation.CalibrationDataCP6[3] = ReportHelper.GetIntValueString(validationDataList, 5324, 8);
            validation.CalibrationDataCP6[4] = ReportHelper.GetFloatValue(validationDataList, 5324, 12, 2) + "°C";
            validation.CalibrationDataCP6[5] = ReportHelper.GetIntValueString(validationDataList, 5342, 0) + ".";
            validation.CalibrationDataCP6[6] = ReportHelper.GetFloatValue(validationDataList, 5332, 4, 2) + validation.GetUnit(validationDataList, 5332);
            validation.CalibrationDataCP6[7] = ReportHelper.GetFloatValue(validationDataList, 5332, 12, 2) + validation.GetUnit(validationDataList, 5332, 8);
            validation.CalibrationDataCP6[8] = ReportHelper.GetFloatValue(validationDataList, 5560, 0, 2);
            validation.CalibrationDataCP6[9] = ReportHelper.GetFloatValue(validationDataList, 5560, 4, 2);
            validation.CalibrationDataCP6[10] = ReportHelper.GetFloatValue(validationDataList, 5560, 8, 2);
            validation.CalibrationDataCP6[11] = ReportHelper.GetFloatValue(validationDataList, 5312, 4, 2) + validation.GetUnit(validationDataList, 5312);
            validation.CalibrationDataCP6[12] = ReportHelper.GetFloatValue(validationDataList, 5312, 8, 2) + validation.GetUnit(validationDataList, 5312);

            validation.CalibrationDataCP6_TS2 = new string[13];
            // The two-sensor status is decoded with the product-calibration decoder, which builds
            // a list such as "Warning, Off" from its bits.
            validation.CalibrationDataCP6_TS2[0] = GetStatusValue(validationDataList, 13912, 0, Validation.StatusType.CalibrationCp6StatusTs2, validation.SensorType.Substring(0, 5));
            validation.CalibrationDataCP6_TS2[1] = ReportHelper.GetFloatValue(validationDataList, 13968, 8, 2) + validation.GetUnit(validationDataList, 13968, 4);
            validation.CalibrationDataCP6_TS2[2] = ReportHelper.GetFloatValue(validationDataList, 14000, 8, 2) + validation.GetUnit(validationDataList, 14000, 4);
            validation.CalibrationDataCP6_TS2[3] = ReportHelper.GetIntValueString(validationDataList, 14032, 8);
            validation.CalibrationDataCP6_TS2[4] = ReportHelper.GetFloatValue(validationDataList, 14064, 8, 2) + " h";
            validation.CalibrationDataCP6_TS2[5] = ReportHelper.GetIntValueString(validationDataList, 14096, 8) + ".";
            validation.CalibrationDataCP6_TS2[6] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentPressureValue, 8, 2) + validation.GetUnit(validationDataList, Register.CurrentPressureValue, 4);
            validation.CalibrationDataCP6_TS2[7] = ReportHelper.GetFloatValue(validationDataList, 14128, 8, 2) + validation.GetUnit(validationDataList, 14128, 4);
            validation.CalibrationDataCP6_TS2[8] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentHumidityValue, 8, 2) + validation.GetUnit(validationDataList, Register.CurrentHumidityValue, 4);
            validation.CalibrationDataCP6_TS2[9] = ReportHelper.GetFloatValue(validationDataList, 13936, 8, 2) + validation.GetUnit(validationDataList, 13936, 4);
            // Slot 10 of the two-sensor array is never assigned and stays null. Slots 11 and 12
            // take the unit from Hmg1MeasurementValueAndLimits at offset 0.
            validation.CalibrationDataCP6_TS2[11] = ReportHelper.GetFloatValue(validationDataList, 13918, 0, 2) + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits, 0);
            validation.CalibrationDataCP6_TS2[12] = ReportHelper.GetFloatValue(validationDataList, 13918, 4, 2) + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits, 0);
        }

        /// <summary>
        /// Sets HasFailedCalibration on the validation report.
        /// </summary>
        /// <param name="validation">Validation object which will be populated with the flag</param>
        private void FillCalibrationPoint1FailedResult(Validation validation)
        {
            // Reads slot 0 of all seven calibration arrays. FillCalibrationDataCP1 and
            // FillCalibrationDataCP2 must have created them, or this line throws.
            string[] allResultFields = { validation.CalibrationDataCP1[0], validation.CalibrationDataCP2[0], validation.CalibrationDataCP1_TS2[0], validation.CalibrationDataCP2_TS2[0], validation.CalibrationDataCP3_TS2[0], validation.CalibrationDataCP4_TS2[0], validation.CalibrationDataCP5_TS2[0] };
            validation.HasFailedCalibration = CheckIsFailed(allResultFields);
        }

        /// <summary>
        /// Sets HasFailedProductCalibration on the validation report.
        /// </summary>
        /// <param name="validation">Validation object which will be populated with the flag</param>
        private void FillProductCalibrationFailedResult(Validation validation)
        {
            // The flag is set when either status text is exactly "Passed" or "Failed".
            string[] allResultFields = { validation.CalibrationDataCP6[0], validation.CalibrationDataCP6_TS2[0] };
            validation.HasFailedProductCalibration = CheckForPassOrFail(allResultFields);
        }

        /// <summary>
        /// Sets HasFailedVerification on the validation report.
        /// </summary>
        /// <param name="validation">Validation object which will be populated with the flag</param>
        private void FillVerificationFailedResult(Validation validation)
        {
            // Reads the verification status of the first two handheld sub-validations and the
            // in-air status, so it needs FillVerificationData and FillInAirVerificationData to
            // have run.
            string[] allResultFields = { validation.VerificationData1[8], validation.VerificationData2[8], validation.InAirVerificationData[20] };
            validation.HasFailedVerification = CheckIsFailed(allResultFields);
        }

        /// <summary>
        /// Sets HasFailedCommTest on the validation report.
        /// </summary>
        /// <param name="validation">Validation object which will be populated with the flag</param>
        private void FillCommTestFailedResult(Validation validation)
        {
            // Slots 3, 7 and 11 are the result slots of the three comm-test rows. When
            // FillAnalogInterface filled no rows they are null and the flag stays false.
            string[] allResultFields = { validation.CommTestData[3], validation.CommTestData[7], validation.CommTestData[11] };
            validation.HasFailedCommTest = CheckIsFailed(allResultFields);
        }

        /// <summary>
        /// True only if some entry equals "Failed" exactly and case-sensitively. Nulls, "---" and
        /// "Not tested" count as not failed, and an empty array gives false.
        /// </summary>
        private bool CheckIsFailed(string[] allResultFields)
        {
            return !string.IsNullOrEmpty(allResultFields.FirstOrDefault(value => value == "Failed"));
        }

        /// <summary>
        /// True if any entry is exactly "Passed" or "Failed". A missing or other status gives
        /// false.
        /// </summary>
        private bool CheckForPassOrFail(string[] allResultFields)
        {
            return !string.IsNullOrEmpty(allResultFields.FirstOrDefault(value => value == "Passed" || value == "Failed"));
        }

        private void GetAcceptableFailedResult(Validation validation)
        {
            // Only an exact "NOK" or the offline failed status marks the correlation as failed.
            // Lowercase variants counted as inactive above do not set the flag.
            string result = new[] { validation.CorrelationPoint1[0], validation.CorrelationPoint2[0], validation.CorrelationPoint3[0], validation.CorrelationPoint4[0], validation.CorrelationPoint5[0], validation.CorrelationPoint6[0] }
                .FirstOrDefault(value => value == "NOK" || OfflineCorrelationReportHelper.IsFailedCorrelation(value));

            validation.HasFailedCorrelation = !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Fills the 12-slot CalibrationDataForSU array. Slots 0 and 9 show the same register, with
        /// slot 9 adding " min". Slots 2 to 8 repeat texts that FillSensorData also reads.
        /// </summary>
        private void CheckCalibrationPointWarnings(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CalibrationDataForSU = new string[12];
            validation.CalibrationDataForSU[0] = ReportHelper.GetFloatValue(validationDataList, 5448, 0, 2);
            validation.CalibrationDataForSU[1] = ReportHelper.GetFloatValue(validationDataList, 5448, 4, 2);
            validation.CalibrationDataForSU[2] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[3] = ReportHelper.GetValidationText(validationDataList, 1288, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[4] = ReportHelper.GetValidationText(validationDataList, 1296, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[5] = ReportHelper.GetValidationText(validationDataList, 1304, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[6] = ReportHelper.GetValidationText(validationDataList, 1312, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[7] = ReportHelper.GetValidationText(validationDataList, 1360, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[8] = ReportHelper.GetValidationText(validationDataList, 1368, ReportHelper.Source.Sensor);
            validation.CalibrationDataForSU[9] = ReportHelper.GetFloatValue(validationDataList, 5448, 0, 2) + " min";
            validation.CalibrationDataForSU[10] = ReportHelper.GetFloatValue(validationDataList, 3306, 4, 2);
            validation.CalibrationDataForSU[11] = ReportHelper.GetFloatValue(validationDataList, 19336, 8, 2);
        }

        /// <summary>
        /// Fills the 14 slots of two-sensor calibration point i. Every address steps by 720 per
        /// point, so point 2's status is read at 10312 + 1440 = 11752. Slots 6 and 7 read 10560 and
        /// 10528 in that order.
        /// </summary>
        private void AssignCalibrationPointTs2(string[] dest, int i, Validation validation, List<ValidationData> validationDataList)
        {
            dest[0] = GetStatusValue(validationDataList, 10312 + 720 * i, 0, Validation.StatusType.CalibrationCp1StatusTs2, validation.SensorType.Substring(0, 5));
            dest[1] = ReportHelper.GetFloatValue(validationDataList, 10368 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 10368 + 720 * i, 4);
            dest[2] = ReportHelper.GetFloatValue(validationDataList, 10400 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 10400 + 720 * i, 4);
            dest[3] = ReportHelper.GetIntValueString(validationDataList, 10432 + 720 * i, 8);
            dest[4] = ReportHelper.GetFloatValue(validationDataList, 10464 + 720 * i, 8, 2) + " h";
            dest[5] = ReportHelper.GetIntValueString(validationDataList, 10496 + 720 * i, 8) + ".";
            dest[6] = ReportHelper.GetFloatValue(validationDataList, 10560 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 10560 + 720 * i, 4);
            dest[7] = ReportHelper.GetFloatValue(validationDataList, 10528 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 10528 + 720 * i, 4);
            dest[8] = ReportHelper.GetFloatValue(validationDataList, Register.HumidityValueCp1 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, Register.HumidityValueCp1 + 720 * i, 4);
            dest[9] = ReportHelper.GetFloatValue(validationDataList, 10336 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 10336 + 720 * i, 4);
            dest[10] = ReportHelper.GetIntValueString(validationDataList, 10912 + 720 * i, 8);
            dest[11] = ReportHelper.GetIntValueString(validationDataList, 10944 + 720 * i, 8) + " seconds";
            dest[12] = ReportHelper.GetFloatValue(validationDataList, 10976 + 720 * i, 8, 2) + " °C";
            dest[13] = ReportHelper.GetFloatValue(validationDataList, 11008 + 720 * i, 8, 2) + validation.GetUnit(validationDataList, 11008 + 720 * i, 4);
        }

        private void AssignCalibrationPointSetTs2(string[] dest, int calibrationPointSet, Validation validation, List<ValidationData> validationDataList)
        {
            // Calculates the start address of one calibration point set
            int addressSetOffset = calibrationPointSet == 1 ? 720 : 4696 * (calibrationPointSet - 1);
            // For example, set 1 starts at 720, set 2 at 4696, set 3 at 9392 and set 4 at 14088,
            // so set 2's status sits at 15008. Slots 5 and 6 of the 11-slot array are not assigned
            // and stay null.
            dest[0] = GetStatusValue(validationDataList, 10312 + addressSetOffset, 0, Validation.StatusType.CalibrationCp1StatusTs2, validation.SensorType.Substring(0, 5));
            dest[1] = ReportHelper.GetFloatValue(validationDataList, 10368 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10368 + addressSetOffset, 4);
            dest[2] = ReportHelper.GetFloatValue(validationDataList, 10400 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10400 + addressSetOffset, 4);
            dest[3] = ReportHelper.GetIntValueString(validationDataList, 10432 + addressSetOffset, 8);
            dest[4] = ReportHelper.GetFloatValue(validationDataList, 10464 + addressSetOffset, 8, 2) + " h";
            dest[7] = ReportHelper.GetFloatValue(validationDataList, 10656 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10656 + addressSetOffset, 4);
            dest[8] = ReportHelper.GetFloatValue(validationDataList, 10688 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10688 + addressSetOffset, 4);
            dest[9] = ReportHelper.GetFloatValue(validationDataList, 10720 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10720 + addressSetOffset, 4);
            dest[10] = ReportHelper.GetFloatValue(validationDataList, 10752 + addressSetOffset, 8, 2) + validation.GetUnit(validationDataList, 10752 + addressSetOffset, 4);
        }

        /// <summary>
        /// True for every sensor except the in-vitro type. The in-vitro type counts as two-point
        /// only when the stored calibration point count is 2.
        /// </summary>
        private bool IsTwoPointCalibration(Validation validation, List<ValidationData> validationDataList)
        {
            bool isInVitroSensor = validation.GetSensorTypeString() == ArcWi1InVitro;
            bool twoPointsActive = ReportHelper.GetIntValue(validationDataList, Register.Parameter10AmountOfCalibrationPoints, ReportHelper.Source.Sensor, 4) == 2;
            return !isInVitroSensor || twoPointsActive;
        }

        /// <summary>
        /// Both digital outputs read slot 1 from the same register, 4350. Slot 2 is the contact
        /// type at offset 4, slot 3 the enable state at offset 0, and slot 4 the decoded output
        /// assignment.
        /// </summary>
        private void FillDigOut1Data(Validation validation, List<ValidationData> validationDataList, string sensorType)
        {
            validation.DigOut1Data = new string[5];
            validation.DigOut1Data[0] = ReportHelper.GetValidationText(validationDataList, 4472, ReportHelper.Source.Sensor);
            validation.DigOut1Data[1] = ReportHelper.GetIntValue(validationDataList, 4350, ReportHelper.Source.Sensor).ToString();
            validation.DigOut1Data[2] = GetDigitalOutputStatus(validationDataList, 4464, 4);
            validation.DigOut1Data[3] = GetDigitalOutputStatus(validationDataList, 4464, 0);
            validation.DigOut1Data[4] = GetStatusValue(validationDataList, 4470, 0, Validation.StatusType.AnalogOutput, sensorType);
        }

        private void FillDigOut2Data(Validation validation, List<ValidationData> validationDataList, string sensorType)
        {
            validation.DigOut2Data = new string[5];
            validation.DigOut2Data[0] = ReportHelper.GetValidationText(validationDataList, 4600, ReportHelper.Source.Sensor);
            validation.DigOut2Data[1] = ReportHelper.GetIntValue(validationDataList, 4350, ReportHelper.Source.Sensor).ToString();
            validation.DigOut2Data[2] = GetDigitalOutputStatus(validationDataList, 4592, 4);
            validation.DigOut2Data[3] = GetDigitalOutputStatus(validationDataList, 4592, 0);
            validation.DigOut2Data[4] = GetStatusValue(validationDataList, 4598, 0, Validation.StatusType.AnalogOutput, sensorType);
        }

        /// <summary>
        /// Reads sixteen firmware texts, eight addresses apart, from 1024 to 1144.
        /// </summary>
        private void FillFirmwareInformation(Validation validation, List<ValidationData> validationDataList)
        {
            validation.FirmwareInfo = new string[16];
            for (int i = 0; i < 16; i++)
            {
                validation.FirmwareInfo[i] = ReportHelper.GetValidationText(validationDataList, 1024 + (i * 8), ReportHelper.Source.Sensor);
            }
        }

        /// <summary>
        /// Reads sixteen sensor info texts, eight addresses apart, from 1280 to 1400.
        /// </summary>
        private void FillSensorInfo(Validation validation, List<ValidationData> validationDataList)
        {
            validation.SensorInfo = new string[16];
            for (int i = 0; i < 16; i++)
            {
                validation.SensorInfo[i] = ReportHelper.GetValidationText(validationDataList, 1280 + (i * 8), ReportHelper.Source.Sensor);
            }
        }

        /// <summary>
        /// Fills the output count line and up to three comm-test rows of four slots: fixed value,
        /// two read-back values and a pass/fail result. Row i reads sub-validation i.
        /// </summary>
        private void FillAnalogInterface(Validation validation, List<ValidationData> validationDataList)
        {
            validation.AnalogInterface = new string[1];

            // With one output the mode comes from ElectricityModi; with any other count it comes
            // from 4488. These are the mode registers FillAnalogOutputs uses for outputs 1 and 2.
            uint analogOutputs = ReportHelper.GetUInt16Value(validationDataList, 1025, 0, 0);
            validation.AnalogInterface[0] = "Analog Outputs: " + analogOutputs.ToString();

            int baseAddress = analogOutputs == 1 ? Register.ElectricityModi : 4488;

            var statusDisplayed = GetStatusValue(validationDataList, baseAddress, 0, Validation.StatusType.AnalogMode);

            bool isOff = statusDisplayed == "Off";
            bool isOn = statusDisplayed == "On";

            // Off and On modes get a single space as unit, all other modes " mA". The unit is
            // chosen once and used for all three rows.
            string unit = isOff || isOn ? " " : " mA";

            validation.CommTestData = new string[12];
            // Rows are filled only when the count is 1 or 2, and both counts fill the same
            // registers. Any other count leaves all twelve slots null.
            for (int i = 0; i < 3; i++)
            {
                if (analogOutputs == 1)
                {
                    validation.CommTestData[i * 4] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterSelectedFixedValue, 0, 2, i) + unit;
                    validation.CommTestData[1 + (i * 4)] = ReportHelper.GetFloatValue(validationDataList, 1024, 0, 2, i) + unit;
                    validation.CommTestData[2 + (i * 4)] = ReportHelper.GetFloatValue(validationDataList, 1026, 0, 2, i) + unit;
                    validation.CommTestData[3 + (i * 4)] = GetCommTestResult(validationDataList, Register.FakeRegisterSelectedFixedValue, i);
                }
                else if (analogOutputs == 2)
                {
                    validation.CommTestData[i * 4] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterSelectedFixedValue, 0, 2, i) + unit;
                    validation.CommTestData[1 + (i * 4)] = ReportHelper.GetFloatValue(validationDataList, 1024, 0, 2, i) + unit;
                    validation.CommTestData[2 + (i * 4)] = ReportHelper.GetFloatValue(validationDataList, 1026, 0, 2, i) + unit;
                    validation.CommTestData[3 + (i * 4)] = GetCommTestResult(validationDataList, Register.FakeRegisterSelectedFixedValue, i);
                }
            }

            // Turns "---" followed by the unit back into the bare marker, so a missing value reads
            // the same whichever unit was chosen.
            for (var i = 0; i < validation.CommTestData.Length; i++)
            {
                if (validation.CommTestData[i] == "---" + unit)
                {
                    validation.CommTestData[i] = "---";
                }
            }
        }

        /// <summary>
        /// Fills 20 slots for analog output 1 and 16 for output 2. The mode decoded for each output
        /// decides units, labels and which slots show "---". Output 1 also has Off and On modes
        /// that switch its limits, values and warning registers to their ECS counterparts.
        /// </summary>
        private void FillAnalogOutputs(Validation validation, List<ValidationData> validationDataList, string device)
        {
            validation.AnaOut1Data = new string[20];
            string unit;

            string mode = GetStatusValue(validationDataList, Register.ElectricityModi, 0, Validation.StatusType.AnalogMode);
            bool isCurrentValueMode = mode == "Current value";
            bool isHoldMode = mode == "Hold last value";
            bool isOff = mode == "Off";
            bool isOn = mode == "On";
            bool offOrOn = isOff || isOn;

            // Off and On use a single space as unit, and every other mode uses " mA".
            unit = offOrOn ? " " : " mA";

            validation.AnaOut1Data[0] = ReportHelper.GetValidationText(validationDataList, Register.ElectricityInterfaceName, ReportHelper.Source.Sensor);

            // Off or On reads the ECS interface limits, other modes the normal constraints
            // register. Offsets 0 and 4 fill slots 1 and 2.
            int address = offOrOn ? Register.ElectricityEcsInterfaceLimitations : Register.ElectricityConstraints;
            validation.AnaOut1Data[1] = ReportHelper.GetFloatValue(validationDataList, address, 0, 2) + unit;
            validation.AnaOut1Data[2] = ReportHelper.GetFloatValue(validationDataList, address, 4, 2) + unit;
            validation.AnaOut1Data[3] = mode;

            // Current primary measurement state and unit
            validation.AnaOut1Data[4] = GetStatusValue(validationDataList, Register.ElectricityCurrentPmCs, 0, Validation.StatusType.AnalogOutput, device);
            // When the output assignment decodes to "NONE", the unit comes from register 2410
            // instead of the measurement value register.
            string currentPMUnit = validation.GetUnit(validationDataList, validation.AnaOut1Data[4] == "NONE" ? 2410 : Register.Hmg1MeasurementValueAndLimits);

            string pmUnit = " °C";
            // In On mode the three values come from the ECS register. Start, end and duration sit
            // at offsets 0, 8 and 4. Otherwise the measurement register gives slots 5, 6 and 7
            // from offsets 0, 4 and 8.
            int pmOffsetAddress = isOn ? Register.ElectricityEcsValuesAndParams : Register.ElectricityMeasurementValue;
            string pmUnitShown = offOrOn ? " " : currentPMUnit;

            // The label slots hold "ECS Start Value", "ECS Duration" and "ECS End Value" in Off or
            // On mode. Otherwise the replacements give " hPa", " s" and " mbar".
            validation.AnaOut1Data[15] = offOrOn ? "ECS Start Value" : pmUnit.Replace("°C", "hPa");
            // Current-value and Off modes show "---" in slots 5 and 6. Hold mode also blanks slot
            // 7.
            validation.AnaOut1Data[5] = isCurrentValueMode || isOff ? "---" : ReportHelper.GetFloatValue(validationDataList, pmOffsetAddress, 0, 2) + pmUnitShown;
            validation.AnaOut1Data[17] = offOrOn ? "ECS End Value" : pmUnit.Replace("°C", "mbar");
            validation.AnaOut1Data[6] = isCurrentValueMode || isOff ? "---" : ReportHelper.GetFloatValue(validationDataList, pmOffsetAddress, offOrOn ? 8 : 4, 2) + (offOrOn ? string.Empty : currentPMUnit);
            validation.AnaOut1Data[16] = offOrOn ? "ECS Duration" : pmUnit.Replace("°C", "s");
            validation.AnaOut1Data[7] = isCurrentValueMode || isOff || isHoldMode ? "---" : ReportHelper.GetFloatValue(validationDataList, pmOffsetAddress, offOrOn ? 4 : 8, 2) + pmUnitShown;
            validation.AnaOut1Data[8] = ReportHelper.GetFloatValue(validationDataList, Register.ElectricityCurrentValues, 0, 2) + unit;
            validation.AnaOut1Data[9] = ReportHelper.GetFloatValue(validationDataList, Register.ElectricityCurrentValues, 4, 2) + unit;

            // Warning/Error settings
            int warningErrorOffset = isOn ? Register.ElectricityEcsWarningMessages : Register.ElectricityWarningMessages;
            validation.AnaOut1Data[10] = isCurrentValueMode || isOff ? "---" : GetStatusValue(validationDataList, warningErrorOffset, 0, Validation.StatusType.AnalogWarning);
            validation.AnaOut1Data[11] = isCurrentValueMode || isOff ? "---" : GetStatusValue(validationDataList, warningErrorOffset, 0, Validation.StatusType.AnalogError);
            // Slots 12 and 13 show thresholds only when the matching warning or error status is
            // not "Disabled". Slot 14 reads offset 12 without that check.
            validation.AnaOut1Data[12] = isCurrentValueMode || isOff ? "---" : validation.AnaOut1Data[10] != "Disabled" ? ReportHelper.GetFloatValue(validationDataList, warningErrorOffset, 4, 2) + unit : "---";
            validation.AnaOut1Data[13] = isCurrentValueMode || isOff ? "---" : validation.AnaOut1Data[11] != "Disabled" ? ReportHelper.GetFloatValue(validationDataList, warningErrorOffset, 8, 2) + unit : "---";
            validation.AnaOut1Data[14] = isCurrentValueMode || isOff ? "---" : ReportHelper.GetFloatValue(validationDataList, warningErrorOffset, 12, 2) + unit;

            validation.AnaOut1Data[18] = ReportHelper.GetFloatValue(validationDataList, Register.FakeRegisterSelectedFixedValue, 0, 2) + unit;
            // Only off and current-value modes have a last-value register. The arguments are
            // passed as (isOff, isCurrentValueMode), matching the parameter names.
            validation.AnaOut1Data[19] = isOff || isCurrentValueMode ? ReportHelper.GetFloatValue(validationDataList, ComputeElectricityLastValsOffset(isOff, isCurrentValueMode), 0, 2) + unit : "---";

            validation.AnaOut2Data = new string[16];
            // Output 2 has no ECS variant. Its unit is " mA" in current, hold and fixed modes and
            // a space otherwise, the reverse of output 1's Off/On rule.
            var mode2 = GetStatusValue(validationDataList, 4488, 0, Validation.StatusType.AnalogMode);
            bool isCurrentValue = mode2 == "Current value";
            bool isHoldLastValue = mode2 == "Hold last value";
            bool isFixedValue = mode2 == "Fixed value";

            unit = isCurrentValue || isHoldLastValue || isFixedValue ? " mA" : " ";
            validation.AnaOut2Data[0] = ReportHelper.GetValidationText(validationDataList, 4480, ReportHelper.Source.Sensor);
            validation.AnaOut2Data[1] = ReportHelper.GetFloatValue(validationDataList, 4494, 0, 2) + unit;
            validation.AnaOut2Data[2] = ReportHelper.GetFloatValue(validationDataList, 4494, 4, 2) + unit;
            validation.AnaOut2Data[3] = mode2;

            validation.AnaOut2Data[4] = GetStatusValue(validationDataList, 4492, 0, Validation.StatusType.AnalogOutput, device);
            string currentPMUnit2 = validation.GetUnit(validationDataList, Register.AnalogOutput2Unit);

            // Current-value mode blanks slots 5 to 7, and hold mode also blanks slot 7. Values get
            // the unit from Register.AnalogOutput2Unit.
            validation.AnaOut2Data[5] = isCurrentValue ? "---" : ReportHelper.GetFloatValue(validationDataList, 4506, 0, 2) + currentPMUnit2;
            validation.AnaOut2Data[6] = isCurrentValue ? "---" : ReportHelper.GetFloatValue(validationDataList, 4506, 4, 2) + currentPMUnit2;
            validation.AnaOut2Data[7] = isCurrentValue || isHoldLastValue ? "---" : ReportHelper.GetFloatValue(validationDataList, 4506, 8, 2) + currentPMUnit2;

            validation.AnaOut2Data[8] = ReportHelper.GetFloatValue(validationDataList, 4542, 0, 2) + unit;
            validation.AnaOut2Data[9] = ReportHelper.GetFloatValue(validationDataList, 4542, 4, 2) + unit;

            validation.AnaOut2Data[10] = isCurrentValue ? "---" : GetStatusValue(validationDataList, 4514, 0, Validation.StatusType.AnalogWarning);
            validation.AnaOut2Data[11] = isCurrentValue ? "---" : GetStatusValue(validationDataList, 4514, 0, Validation.StatusType.AnalogError);
            // Slots 12 and 13 always append " mA" instead of the mode-dependent unit.
            validation.AnaOut2Data[12] = isCurrentValue ? "---" : validation.AnaOut2Data[10] != "Disabled" ? ReportHelper.GetFloatValue(validationDataList, 4514, 4, 2) + " mA" : "---";
            validation.AnaOut2Data[13] = isCurrentValue ? "---" : validation.AnaOut2Data[11] != "Disabled" ? ReportHelper.GetFloatValue(validationDataList, 4514, 8, 2) + " mA" : "---";
            validation.AnaOut2Data[14] = isCurrentValue ? "---" : ReportHelper.GetFloatValue(validationDataList, 4514, 12, 2) + unit;

            // The last-value slot is filled only in current-value mode. Every other mode shows
            // "---".
            validation.AnaOut2Data[15] = isCurrentValue ? ReportHelper.GetFloatValue(validationDataList, 4512, 0, 2) + " mA" : "---";
        }

        /// <summary>
        /// Returns the last-value register: the ECS fixed value when off, the test value in
        /// current-value mode, and 0 when neither flag is set. If both were true, the current-value
        /// register would win because it is assigned last.
        /// </summary>
        private int ComputeElectricityLastValsOffset(bool isOff, bool isCurrentValueMode)
        {
            int offset = 0;
            if (isOff)
            {
                offset = Register.ElectricityEcsFixedValue;
            }

            if (isCurrentValueMode)
            {
                offset = Register.ElectricityValueForTest;
            }

            return offset;
        }

        /// <summary>
        /// Slot 0 is an integer at 4096, slot 1 the decoded rate at 4102, and slot 2 is fixed at
        /// "8". Parity and stop bits decode different masks of the same register, 4108.
        /// </summary>
        private void FillDigiCommData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.DigiCommData = new string[5];
            validation.DigiCommData[0] = ReportHelper.GetIntValueString(validationDataList, 4096, 0);
            validation.DigiCommData[1] = GetStatusValue(validationDataList, 4102, 0, Validation.StatusType.DigitalCommunicationRate);
            validation.DigiCommData[2] = "8";
            validation.DigiCommData[3] = GetStatusValue(validationDataList, 4108, 0, Validation.StatusType.DigitalParity);
            validation.DigiCommData[4] = GetStatusValue(validationDataList, 4108, 0, Validation.StatusType.DigitalStop);
        }

        /// <summary>
        /// Most slots append the unit of register 2410. Slots 12 and 15 use a fixed " h".
        /// </summary>
        private void FillSensorStatusData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.SensorStatusData = new string[18];
            validation.SensorStatusData[0] = ReportHelper.GetFloatValue(validationDataList, 4608, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[1] = ReportHelper.GetFloatValue(validationDataList, 4608, 4, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[2] = ReportHelper.GetFloatValue(validationDataList, 4612, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[3] = ReportHelper.GetFloatValue(validationDataList, 4612, 4, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[4] = ReportHelper.GetFloatValue(validationDataList, 4616, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[5] = ReportHelper.GetFloatValue(validationDataList, 4616, 4, 2) + validation.GetUnit(validationDataList, 2410);

            validation.SensorStatusData[6] = ReportHelper.GetIntValueString(validationDataList, 4682, 0);
            validation.SensorStatusData[7] = ReportHelper.GetIntValueString(validationDataList, 4688, 0);
            validation.SensorStatusData[8] = ReportHelper.GetIntValueString(validationDataList, 4688, 4);
            validation.SensorStatusData[9] = ReportHelper.GetIntValueString(validationDataList, 4692, 0);
            validation.SensorStatusData[10] = ReportHelper.GetFloatValue(validationDataList, 4988, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[11] = ReportHelper.GetFloatValue(validationDataList, 4988, 4, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[12] = ReportHelper.GetFloatValue(validationDataList, 4988, 8, 2) + " h"; // Unit is always h
            validation.SensorStatusData[13] = ReportHelper.GetFloatValue(validationDataList, 4996, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[14] = ReportHelper.GetFloatValue(validationDataList, 4996, 4, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[15] = ReportHelper.GetFloatValue(validationDataList, 4996, 8, 2) + " h";
            validation.SensorStatusData[16] = ReportHelper.GetFloatValue(validationDataList, 4624, 0, 2) + validation.GetUnit(validationDataList, 2410);
            validation.SensorStatusData[17] = ReportHelper.GetFloatValue(validationDataList, 4624, 4, 2) + validation.GetUnit(validationDataList, 2410);
        }

        /// <summary>
        /// MeasurementData holds two leading values and then 19 more at offset 4 of registers 32
        /// apart, from 2472 to 3048, each followed by its own unit.
        /// </summary>
        private void FillSensorStatusDataWeldetix(Validation validation, List<ValidationData> validationDataList)
        {
            validation.MeasurementData = new string[21];
            validation.MeasurementData[0] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg1MeasurementValueAndLimits, 4, 2) + validation.GetUnit(validationDataList, Register.Hmg1MeasurementValueAndLimits);
            validation.MeasurementData[1] = ReportHelper.GetFloatValue(validationDataList, 2410, 4, 2) + validation.GetUnit(validationDataList, 2410);
            for (int i = 0; i < 19; i++)
            {
                validation.MeasurementData[i + 2] = ReportHelper.GetFloatValue(validationDataList, 2472 + (i * 32), 4, 2) + validation.GetUnit(validationDataList, 2472 + (i * 32));
            }
        }

        /// <summary>
        /// Fills 24 general sensor slots, mostly texts. Slot 6 is later replaced by "---" when the
        /// report is an in-air verification. Slot 7 repeats the full text whose first three
        /// characters are the device code.
        /// </summary>
        private void FillSensorData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.SensorData = new string[24];
            validation.SensorData[0] = ReportHelper.GetValidationText(validationDataList, 1288, ReportHelper.Source.Sensor);
            validation.SensorData[1] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Sensor);
            validation.SensorData[2] = ReportHelper.GetValidationText(validationDataList, 1312, ReportHelper.Source.Sensor);
            validation.SensorData[3] = ReportHelper.GetValidationText(validationDataList, 1368, ReportHelper.Source.Sensor);
            validation.SensorData[4] = ReportHelper.GetValidationText(validationDataList, 1296, ReportHelper.Source.Sensor);
            validation.SensorData[5] = ReportHelper.GetValidationText(validationDataList, 1304, ReportHelper.Source.Sensor);

            validation.SensorData[6] = SensorStatusConverter.GetSensorStatusBy(validationDataList, Register.Hmg1MeasurementValueAndLimits, 9);

            validation.SensorData[7] = ReportHelper.GetValidationText(validationDataList, 1032, ReportHelper.Source.Sensor);
            string parameter1 = ReportHelper.GetFloatValue(validationDataList, 4872, 0, 2);
            string sensorStatusBits = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 0, 2);
            // Uses the value at 4872 unless it is the missing marker, in which case it falls back
            // to the quality indicators at offset 0.
            validation.SensorData[8] = parameter1 != ReportHelper.MissingRegisterDisplay ? parameter1 : sensorStatusBits;

            validation.SensorData[9] = ReportHelper.GetFloatValue(validationDataList, 4676, 0, 2);
            validation.SensorData[10] = ReportHelper.GetValidationText(validationDataList, 1600, ReportHelper.Source.Sensor);
            validation.SensorData[11] = ReportHelper.GetValidationText(validationDataList, 1160, ReportHelper.Source.Sensor);
            validation.SensorData[12] = ReportHelper.GetValidationText(validationDataList, 1152, ReportHelper.Source.Sensor);
            validation.SensorData[13] = ReportHelper.GetValidationText(validationDataList, 1184, ReportHelper.Source.Sensor);
            validation.SensorData[14] = ReportHelper.GetValidationText(validationDataList, 1168, ReportHelper.Source.Sensor);
            validation.SensorData[15] = ReportHelper.GetValidationText(validationDataList, 1176, ReportHelper.Source.Sensor);
            validation.SensorData[16] = ReportHelper.GetValidationText(validationDataList, 1240, ReportHelper.Source.Sensor);
            validation.SensorData[17] = ReportHelper.GetFloatValue(validationDataList, 5448, 4, 3);
            validation.SensorData[18] = ReportHelper.GetFloatValue(validationDataList, 3306, 4, 2);
            string value = ReportHelper.GetFloatValue(validationDataList, 4670, 4, 2);
            // An empty string from the float read becomes the missing-register marker.
            validation.SensorData[19] = value != string.Empty ? value : ReportHelper.MissingRegisterDisplay;

            validation.SensorData[20] = ConvertQualityIndicatorStatus(validationDataList, validation.SensorType);
            validation.SensorData[21] = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 0, 2);

            validation.SensorData[22] = ReportHelper.GetValidationText(validationDataList, 1792, ReportHelper.Source.Sensor);
            validation.SensorData[23] = ReportHelper.GetValidationText(validationDataList, 1808, ReportHelper.Source.Sensor);
        }

        /// <summary>
        /// Tries sub-validations 0, 1 and 2 of a handheld register and stops at the first text that
        /// is not "---". The out index ends one past the sub-validation used. For example, text
        /// found in sub 1 gives index 2, and no text in any of the three gives index 3.
        /// </summary>
        private string GetFirstHandheldText(int address, List<ValidationData> validationDataList, out int index)
        {
            index = 0;
            string text = "---";
            while (index <= 2)
            {
                // The test runs before each read, so the loop stops right after the first hit. A
                // null text also counts as a hit, because null is not "---".
                if (text != "---")
                {
                    break;
                }

                text = ReportHelper.GetValidationText(validationDataList, address, ReportHelper.Source.Handheld, index);
                index++;
            }

            return text;
        }

        /// <summary>
        /// Starts all 22 slots at "---" and fills them only for in-air verifications. Each found
        /// result text is split into two rows, and the status and name are read from the
        /// sub-validation where the second result was found.
        /// </summary>
        private void FillInAirVerificationData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.InAirVerificationData = new string[22];
            for (int i = 0; i < validation.InAirVerificationData.Length; i++)
            {
                validation.InAirVerificationData[i] = "---";
            }

            if (!validation.IsInAirVerification)
            {
                return;
            }

            // In-air reports blank slot 6 of SensorData, so FillSensorData must have run first.
            validation.SensorData[6] = "---";
            string firstResult = GetFirstHandheldText(1290, validationDataList, out int index);
            // When the first result came from sub 0 and the first handheld verification has no
            // status, its name slot is blanked. The same holds for sub 1 and the second
            // verification.
            if (index == 1 && validation.VerificationData1[8] == "---")
            {
                validation.VerificationData1[0] = "---";
            }

            if (index == 2 && validation.VerificationData2[8] == "---")
            {
                validation.VerificationData2[0] = "---";
            }

            if (firstResult != "---")
            {
                // The text is split on '|' and needs at least ten parts, or indexing throws. Even
                // parts 0, 2, 4, 6 and 8 go to slots 0 to 4 and odd parts to slots 5 to 9. For
                // example, "a|b|c|d|e|f|g|h|i|j" gives a, c, e, g, i, then b, d, f, h, j.
                string[] parts = firstResult.Split('|');
                validation.InAirVerificationData[0] = parts[0];
                validation.InAirVerificationData[1] = parts[2];
                validation.InAirVerificationData[2] = parts[4];
                validation.InAirVerificationData[3] = parts[6];
                validation.InAirVerificationData[4] = parts[8];
                validation.InAirVerificationData[5] = parts[1];
                validation.InAirVerificationData[6] = parts[3];
                validation.InAirVerificationData[7] = parts[5];
                validation.InAirVerificationData[8] = parts[7];
                validation.InAirVerificationData[9] = parts[9];
            }

            string secondResult = GetFirstHandheldText(1291, validationDataList, out index);
            // Turns the one-past count into the sub-validation that held the second result. If
            // none held it, the value is 2, so the status and name below read sub 2.
            index--;
            if (secondResult != "---")
            {
                string[] parts = secondResult.Split('|');
                validation.InAirVerificationData[10] = parts[0];
                validation.InAirVerificationData[11] = parts[2];
                validation.InAirVerificationData[12] = parts[4];
                validation.InAirVerificationData[13] = parts[6];
                validation.InAirVerificationData[14] = parts[8];
                validation.InAirVerificationData[15] = parts[1];
                validation.InAirVerificationData[16] = parts[3];
                validation.InAirVerificationData[17] = parts[5];
                validation.InAirVerificationData[18] = parts[7];
                validation.InAirVerificationData[19] = parts[9];
            }

            validation.InAirVerificationData[20] = GetStatusValue(validationDataList, 1289, 0, Validation.StatusType.VerificationStatus, string.Empty, index);
            validation.InAirVerificationData[21] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Handheld, index) ?? "---";
        }

        /// <summary>
        /// Fills three handheld verification blocks from sub-validations 0, 1 and 2 of the same
        /// registers. Some slots appear only when their source text is present. Slot 8 of each
        /// block holds the decoded result that the failed flag and the in-air step read.
        /// </summary>
        private void FillVerificationData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.VerificationData1 = new string[23];
            validation.VerificationData1[0] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Handheld) ?? "---";
            validation.VerificationData1[1] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg1MeasurementValueAndLimits, 4, 2, 0, 0) + validation.GetUnit(validationDataList, 1297);
            validation.VerificationData1[2] = ReportHelper.GetFloatValue(validationDataList, 1285, 0, 2) + validation.GetUnit(validationDataList, 1297);
            validation.VerificationData1[3] = ReportHelper.GetFloatValue(validationDataList, 1281, 0, 2) + validation.GetUnit(validationDataList, 1282);
            validation.VerificationData1[4] = ReportHelper.GetValidationText(validationDataList, 9504, ReportHelper.Source.Sensor);
            validation.VerificationData1[5] = ReportHelper.GetFloatValue(validationDataList, 1298, 0, 2) + validation.GetUnit(validationDataList, 1299);
            validation.VerificationData1[6] = ReportHelper.GetFloatValue(validationDataList, 1283, 0, 2) + validation.GetUnit(validationDataList, 1297);
            validation.VerificationData1[7] = ReportHelper.GetFloatValue(validationDataList, 1284, 0, 2) + validation.GetUnit(validationDataList, 1297);
            // GetTestResult maps 0 to "Failed", 1 to "Passed" and anything else to "Not tested". A
            // missing register gives "---".
            validation.VerificationData1[8] = GetStatusValue(validationDataList, 1286, 0, Validation.StatusType.VerificationStatus);
            validation.VerificationData1[11] = ReportHelper.GetValidationText(validationDataList, 1292, ReportHelper.Source.Handheld);
            // Slots 9, 10 and 12 are filled only when the text at 1292 is present or the sensor is
            // single use. Otherwise they stay null.
            if (validation.VerificationData1[11] != "---" || validation.IsSingleUse)
            {
                validation.VerificationData1[12] = "Yes";
                validation.VerificationData1[9] = ReportHelper.GetFloatValue(validationDataList, 1301, 0, 2) + validation.GetUnit(validationDataList, 1297);
                validation.VerificationData1[10] = ReportHelper.GetFloatValue(validationDataList, 1295, 0, 2) + validation.GetUnit(validationDataList, 1293);
            }

            validation.VerificationData1[13] = ReportHelper.GetFloatValue(validationDataList, 2857, 0, 2) + validation.GetUnit(validationDataList, 2856);
            validation.VerificationData1[14] = ReportHelper.GetFloatValue(validationDataList, 41830, 0, 2) + validation.GetUnit(validationDataList, 2856);
            validation.VerificationData1[15] = ReportHelper.GetFloatValue(validationDataList, 41831, 0, 2) + validation.GetUnit(validationDataList, 2856);
            // Slot 16 is filled only for MIX sensors, compared without regard to case. Slots 17 to
            // 22 are never assigned here.
            if (validation.GetSensorTypeString().Equals(UniversalMix, StringComparison.OrdinalIgnoreCase))
            {
                validation.VerificationData1[16] = ReportHelper.GetValidationText(validationDataList, 1287, ReportHelper.Source.Handheld) ?? "---";
            }

            validation.VerificationData2 = new string[16];
            validation.VerificationData2[0] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Handheld, 1) ?? "---";
            validation.VerificationData2[1] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg1MeasurementValueAndLimits, 4, 2, 1, 0) + validation.GetUnit(validationDataList, 1297, 0, 1);
            validation.VerificationData2[2] = ReportHelper.GetFloatValue(validationDataList, 1285, 0, 2, 1) + validation.GetUnit(validationDataList, 1297, 0, 1);
            validation.VerificationData2[3] = ReportHelper.GetFloatValue(validationDataList, 1281, 0, 2, 1) + validation.GetUnit(validationDataList, 1282, 0, 1);
            // The second block is marked "Yes" in slot 12, and slot 4 gets its text from sub 1,
            // only when slot 3, value and unit together, is not "---".
            if (validation.VerificationData2[3] != "---")
            {
                validation.VerificationData2[4] = ReportHelper.GetValidationText(validationDataList, 9504, ReportHelper.Source.Sensor, 1);
                validation.VerificationData2[12] = "Yes";
            }
            else
            {
                validation.VerificationData2[4] = "---";
                validation.VerificationData2[12] = "---";
            }

            validation.VerificationData2[5] = ReportHelper.GetFloatValue(validationDataList, 1298, 0, 2, 1) + validation.GetUnit(validationDataList, 1299, 0, 1);
            validation.VerificationData2[6] = ReportHelper.GetFloatValue(validationDataList, 1283, 0, 2, 1) + validation.GetUnit(validationDataList, 1297, 0, 1);
            validation.VerificationData2[7] = ReportHelper.GetFloatValue(validationDataList, 1284, 0, 2, 1) + validation.GetUnit(validationDataList, 1297, 0, 1);
            validation.VerificationData2[8] = GetStatusValue(validationDataList, 1286, 0, Validation.StatusType.VerificationStatus, string.Empty, 1);
            validation.VerificationData2[9] = ReportHelper.GetFloatValue(validationDataList, 1301, 0, 2, 1) + validation.GetUnit(validationDataList, 1297, 0, 1);
            validation.VerificationData2[10] = ReportHelper.GetFloatValue(validationDataList, 1295, 0, 2, 1) + validation.GetUnit(validationDataList, 1293, 0, 1);
            validation.VerificationData2[11] = ReportHelper.GetValidationText(validationDataList, 1292, ReportHelper.Source.Handheld, 1);
            // When the text at 1292 exists for sub 1, slot 12 is set to "Yes" and slots 9 and 10
            // are read again from the same registers.
            if (validation.VerificationData2[11] != "---")
            {
                validation.VerificationData2[12] = "Yes";
                validation.VerificationData2[9] = ReportHelper.GetFloatValue(validationDataList, 1301, 0, 2, 1) + validation.GetUnit(validationDataList, 1297, 0, 1);
                validation.VerificationData2[10] = ReportHelper.GetFloatValue(validationDataList, 1295, 0, 2, 1) + validation.GetUnit(validationDataList, 1293, 0, 1);
            }

            validation.VerificationData2[13] = ReportHelper.GetFloatValue(validationDataList, 2761, 0, 2, 1) + validation.GetUnit(validationDataList, 2760);
            validation.VerificationData2[14] = ReportHelper.GetFloatValue(validationDataList, 41864, 0, 2, 1) + validation.GetUnit(validationDataList, 2760);
            validation.VerificationData2[15] = ReportHelper.GetFloatValue(validationDataList, 41865, 0, 2, 1) + validation.GetUnit(validationDataList, 2760);

            validation.VerificationData3 = new string[13];
            // The third block is read from sub 2, and its name has no "---" fallback for a null
            // text.
            validation.VerificationData3[0] = ReportHelper.GetValidationText(validationDataList, 1280, ReportHelper.Source.Handheld, 2);
            validation.VerificationData3[1] = ReportHelper.GetFloatValue(validationDataList, Register.Hmg1MeasurementValueAndLimits, 4, 2, 2, 0) + validation.GetUnit(validationDataList, 1297, 0, 2);
            validation.VerificationData3[2] = ReportHelper.GetFloatValue(validationDataList, 1285, 0, 2, 2) + validation.GetUnit(validationDataList, 1297, 0, 2);
            validation.VerificationData3[3] = ReportHelper.GetFloatValue(validationDataList, 1281, 0, 2, 2) + validation.GetUnit(validationDataList, 1282, 0, 2);
            if (validation.VerificationData3[3] != "---")
            {
                validation.VerificationData3[4] = ReportHelper.GetValidationText(validationDataList, 9504, ReportHelper.Source.Sensor, 2);
                validation.VerificationData3[12] = "Yes";
            }
            else
            {
                validation.VerificationData3[4] = "---";
                validation.VerificationData3[12] = "---";
            }

            validation.VerificationData3[5] = ReportHelper.GetFloatValue(validationDataList, 1298, 0, 2, 2) + validation.GetUnit(validationDataList, 1299, 0, 2);
            validation.VerificationData3[6] = ReportHelper.GetFloatValue(validationDataList, 1283, 0, 2, 2) + validation.GetUnit(validationDataList, 1297, 0, 2);
            validation.VerificationData3[7] = ReportHelper.GetFloatValue(validationDataList, 1284, 0, 2, 2) + validation.GetUnit(validationDataList, 1297, 0, 2);
            validation.VerificationData3[8] = GetStatusValue(validationDataList, 1286, 0, Validation.StatusType.VerificationStatus, string.Empty, 2);
            validation.VerificationData3[9] = ReportHelper.GetFloatValue(validationDataList, 1301, 0, 2, 2) + validation.GetUnit(validationDataList, 1297, 0, 2);
            validation.VerificationData3[10] = ReportHelper.GetFloatValue(validationDataList, 1295, 0, 2, 2) + validation.GetUnit(validationDataList, 1293, 0, 2);
            validation.VerificationData3[11] = ReportHelper.GetValidationText(validationDataList, 1292, ReportHelper.Source.Handheld, 2);
        }

        /// <summary>
        /// Lists up to ten cap-history entries, newest first. Entries are 10 addresses apart from
        /// each base register. Rows past the stored count show "---".
        /// </summary>
        private void FillCapHistoryData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CapHistoryRefNumber = new string[10];
            validation.CapHistorySerialNumber = new string[10];
            validation.CapHistoryTimestamp = new string[10];
            // The uint counter is cast to int. A value above int.MaxValue wraps to a negative
            // number and leaves every row as "---".
            int counter = (int)ReportHelper.GetIntValue(validationDataList, Register.CapHistoryCounter, ReportHelper.Source.Sensor);
            // Caps the counter at 10. For example, a stored 14 shows only the entries 9 down to 0.
            counter = counter > 10 ? 10 : counter;
            for (int i = 0; i < 10; i++)
            {
                if (i < counter)
                {
                    // Row i reads entry counter - 1 - i, so with a counter of 3, rows 0, 1 and 2
                    // read entries 2, 1 and 0.
                    int entry = counter - i - 1;
                    validation.CapHistoryRefNumber[i] = ReportHelper.GetUIntValueString(validationDataList, Register.BaseCapHistoryRefNumber + entry * 10, 0);
                    validation.CapHistorySerialNumber[i] = ReportHelper.GetUIntValueString(validationDataList, Register.BaseCapHistorySerialNumber + entry * 10, 0);
                    string timestamp = ReportHelper.GetValidationOriginalText(validationDataList, Register.BaseCapHistoryTimestamp + entry * 10, ReportHelper.Source.Sensor, 0);
                    // The stored text is parsed as yyyyMMddHHmmss and treated as UTC. Without
                    // AdjustToUniversal, the result is converted to local time before formatting.
                    if (DateTime.TryParseExact(timestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime dateTime))
                    {
                        validation.CapHistoryTimestamp[i] = dateTime.ToUiCultureString();
                    }
                    else
                    {
                        // "---" is kept. Any other text that does not parse is shown as "Invalid
                        // timestamp".
                        validation.CapHistoryTimestamp[i] = timestamp;
                        if (!"---".Equals(timestamp))
                        {
                            validation.CapHistoryTimestamp[i] = "Invalid timestamp";
                        }
                    }

                    // Overwritten on every filled row, so slot 3 ends with the serial number of
                    // the last row, which is the oldest entry. FillVisiFermMilliAmpereData must
                    // have created the array.
                    validation.VisiFermMilliAmpereData[3] = validation.CapHistorySerialNumber[i];
                }
                else
                {
                    validation.CapHistoryRefNumber[i] = "---";
                    validation.CapHistorySerialNumber[i] = "---";
                    validation.CapHistoryTimestamp[i] = "---";
                }
            }
        }

        /// <summary>
        /// Fills 19 slots of quality, humidity, pressure and verification values. Slot 7 is not
        /// assigned. Slot 3 may later be replaced by FillCapHistoryData.
        /// </summary>
        private void FillVisiFermMilliAmpereData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.VisiFermMilliAmpereData = new string[19];
            validation.VisiFermMilliAmpereData[0] = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 0, 2);
            validation.VisiFermMilliAmpereData[1] = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 4, 2);
            validation.VisiFermMilliAmpereData[2] = ConvertQualityIndicatorStatus(validationDataList, validation.SensorType);
            validation.VisiFermMilliAmpereData[3] = ReportHelper.GetUInt16Value(validationDataList, 3626, 0, 0).ToString();
            validation.VisiFermMilliAmpereData[4] = ReportHelper.GetValidationText(validationDataList, 1400, ReportHelper.Source.Sensor);
            validation.VisiFermMilliAmpereData[5] = ReportHelper.GetUInt16Value(validationDataList, 4702, 0, 0).ToString();
            validation.VisiFermMilliAmpereData[6] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter3Value, 4, 2);
            validation.VisiFermMilliAmpereData[8] = ReportHelper.GetFloatValue(validationDataList, Register.HumidityValueCp2, 8, 2);
            validation.VisiFermMilliAmpereData[9] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentHumidityValue, 8, 2);
            validation.VisiFermMilliAmpereData[10] = ReportHelper.GetFloatValue(validationDataList, Register.PressureValueCp1, 8, 2);
            validation.VisiFermMilliAmpereData[11] = ReportHelper.GetFloatValue(validationDataList, Register.PressureValueCp2, 8, 2);
            validation.VisiFermMilliAmpereData[12] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentPressureValue, 8, 2);
            validation.VisiFermMilliAmpereData[13] = ReportHelper.GetUInt16Value(validationDataList, 3648, 0, 0).ToString();

            // Verification
            string pressureVerificationSig = ReportHelper.GetFloatValue(validationDataList, Register.PressureVerification, 8, 2);
            string humidityVerificationSig = ReportHelper.GetFloatValue(validationDataList, Register.HumidityVerification, 8, 2);
            string pressureVerificationP1 = ReportHelper.GetFloatValue(validationDataList, Register.PressureVerificationP1, 0, 2);
            string humidityVerificationP1 = ReportHelper.GetFloatValue(validationDataList, Register.HumidityVerificationP1, 0, 2);
            // The P1 verification value is preferred, and the register at offset 8 is used only
            // when P1 is missing. The P2 values are read from sub-validation 1.
            validation.VisiFermMilliAmpereData[14] = pressureVerificationP1 != ReportHelper.MissingRegisterDisplay ? pressureVerificationP1 : pressureVerificationSig;
            validation.VisiFermMilliAmpereData[15] = humidityVerificationP1 != ReportHelper.MissingRegisterDisplay ? humidityVerificationP1 : humidityVerificationSig;
            validation.VisiFermMilliAmpereData[16] = ReportHelper.GetFloatValue(validationDataList, Register.PressureVerificationP2, 0, 2, 1);
            validation.VisiFermMilliAmpereData[17] = ReportHelper.GetFloatValue(validationDataList, Register.HumidityVerificationP2, 0, 2, 1);

            validation.VisiFermMilliAmpereData[18] = ReportHelper.GetUIntValueString(validationDataList, 3530, 4);
        }

        /// <summary>
        /// Same verification fallback as FillVisiFermMilliAmpereData, using the CO2-specific
        /// registers. Slots 7 and 10 read the same value and unit.
        /// </summary>
        private void FillCO2SensorData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.CO2SensorData = new string[16];
            validation.CO2SensorData[0] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter3Value, 4, 2);
            validation.CO2SensorData[1] = ReportHelper.GetFloatValue(validationDataList, Register.VerificationParameter2, 8, 2);
            validation.CO2SensorData[2] = ReportHelper.GetFloatValue(validationDataList, Register.VerificationParameter3, 8, 2);
            validation.CO2SensorData[3] = ReportHelper.GetFloatValue(validationDataList, Register.HumidityValueCp2, 8, 2) + validation.GetUnit(validationDataList, Register.HumidityValueCp2, 4);
            validation.CO2SensorData[4] = ReportHelper.GetFloatValue(validationDataList, Register.HumidityValueCp1, 8, 2) + validation.GetUnit(validationDataList, Register.HumidityValueCp1, 4);
            validation.CO2SensorData[5] = ReportHelper.GetFloatValue(validationDataList, Register.PressureValueCp1, 8, 2) + validation.GetUnit(validationDataList, Register.PressureValueCp1, 4);
            validation.CO2SensorData[6] = ReportHelper.GetFloatValue(validationDataList, Register.PressureValueCp2, 8, 2) + validation.GetUnit(validationDataList, Register.PressureValueCp2, 4);
            validation.CO2SensorData[7] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter2CurrentUnit, 4, 2) + validation.GetUnit(validationDataList, Register.Parameter2CurrentUnit);

            // Verification
            string pressureVerificationSig = ReportHelper.GetFloatValue(validationDataList, Register.CO2PressureVerification, 8, 2);
            string humidityVerificationSig = ReportHelper.GetFloatValue(validationDataList, Register.CO2HumidityVerification, 8, 2);
            string pressureVerificationP1 = ReportHelper.GetFloatValue(validationDataList, Register.CO2PressureVerificationP1, 0, 2);
            string humidityVerificationP1 = ReportHelper.GetFloatValue(validationDataList, Register.CO2HumidityVerificationP1, 0, 2);
            validation.CO2SensorData[8] = pressureVerificationP1 != ReportHelper.MissingRegisterDisplay ? pressureVerificationP1 : pressureVerificationSig;
            validation.CO2SensorData[9] = humidityVerificationP1 != ReportHelper.MissingRegisterDisplay ? humidityVerificationP1 : humidityVerificationSig;
            validation.CO2SensorData[10] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter2CurrentUnit, 4, 2) + validation.GetUnit(validationDataList, Register.Parameter2CurrentUnit);
            validation.CO2SensorData[11] = ReportHelper.GetFloatValue(validationDataList, Register.Parameter3Value, 4, 2) + validation.GetUnit(validationDataList, Register.Parameter3Value);
            validation.CO2SensorData[12] = ReportHelper.GetFloatValue(validationDataList, Register.CO2PressureVerificationP2, 0, 2, 1);
            validation.CO2SensorData[13] = ReportHelper.GetFloatValue(validationDataList, Register.CO2HumidityVerificationP2, 0, 2, 1);
            validation.CO2SensorData[14] = validation.GetUnit(validationDataList, Register.CalibrationUnit);
            validation.CO2SensorData[15] = validation.GetUnit(validationDataList, Register.ProductCalibrationUnit);
        }

        /// <summary>
        /// Slots 3 and 4 use the same current pressure and humidity registers as slots 6 and 8 of
        /// CalibrationDataCP6_TS2.
        /// </summary>
        private void FillProductCalibrationData(Validation validation, List<ValidationData> validationDataList)
        {
            validation.ProductCalibrationData = new string[7];
            validation.ProductCalibrationData[0] = ReportHelper.GetFloatValue(validationDataList, 13968, 8, 2) + validation.GetUnit(validationDataList, 13968, 4);
            validation.ProductCalibrationData[1] = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 8, 2);
            validation.ProductCalibrationData[2] = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, 0, 2);
            validation.ProductCalibrationData[3] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentPressureValue, 8, 2) + validation.GetUnit(validationDataList, Register.CurrentPressureValue, 4);
            validation.ProductCalibrationData[4] = ReportHelper.GetFloatValue(validationDataList, Register.CurrentHumidityValue, 8, 2) + validation.GetUnit(validationDataList, Register.CurrentHumidityValue, 4);
            validation.ProductCalibrationData[5] = ReportHelper.GetFloatValue(validationDataList, 5318, 8, 2) + validation.GetUnit(validationDataList, 5318, 4);
            validation.ProductCalibrationData[6] = ReportHelper.GetFloatValue(validationDataList, 4872, 0, 2);
        }

        /// <summary>
        /// Maps the quality indicator text to a label. Only three exact texts have labels, and
        /// anything else gives the missing-register marker.
        /// </summary>
        private string ConvertQualityIndicatorStatus(List<ValidationData> validationDataList, string device)
        {
            // Offset 0 is read when the device starts with HammiX and its sixth character is a
            // dot, otherwise offset 8. The && skips Substring(5, 1) for other prefixes, but a
            // matching device needs at least six characters.
            bool useParameter1 = device.Substring(0, 3) == HammiX && device.Substring(5, 1) == ".";
            string dataValue = ReportHelper.GetFloatValue(validationDataList, Register.QualityIndicators, useParameter1 ? 0 : 8, 2);
            if (string.Equals(dataValue, ".."))
            {
                return "Controller Check";
            }

            if (string.Equals(dataValue, "66"))
            {
                return "Weak Foam";
            }

            if (string.Equals(dataValue, "64"))
            {
                return "Fouled";
            }

            return ReportHelper.MissingRegisterDisplay;
        }

        /// <summary>
        /// Returns the text from sub 0 when that register exists there, otherwise the text from sub
        /// 1. The result can still be null, so callers add their own fallback.
        /// </summary>
        private string GetHandheldValidationText(List<ValidationData> validationDataList, int address)
        {
            string text = ReportHelper.GetValidationText(validationDataList, address, ReportHelper.Source.Handheld, 0);
            if (!ReportHelper.IsRegisterExisting(validationDataList, address, ReportHelper.Source.Handheld, 0))
            {
                text = ReportHelper.GetValidationText(validationDataList, address, ReportHelper.Source.Handheld, 1);
            }

            return text;
        }

        /// <summary>
        /// Decodes one half of an eight-byte digital-output register: offset 0 is the enable state
        /// and offset 4 the contact type. Any other length, or no value, gives "---". The lookup
        /// matches by address only and takes the first entry in any sub-validation.
        /// </summary>
        private string GetDigitalOutputStatus(List<ValidationData> valList, int address, int startIndex)
        {
            var item = valList.Find(data => data.Address == address);
            if (item.value == null || item.value.Length != 8)
            {
                return "---";
            }

            // ReportHelper.GetByteArray supplies the bytes from startIndex, and BitConverter reads
            // them as an int in the machine's byte order.
            int state = BitConverter.ToInt32(ReportHelper.GetByteArray(item, startIndex), 0);
            if (startIndex == 0)
            {
                switch (state)
                {
                    case 0:
                        return "Disabled";
                    case 1:
                        return "Enabled";
                    case 2:
                        return "Inverted";
                    default:
                        return string.Empty;
                }
            }

            // Any start index other than 0 or 4 gives an empty string, as do unlisted state
            // values.
            if (startIndex != 4)
            {
                return string.Empty;
            }

            switch (state)
            {
                case 0:
                    return "Normally open";
                case 1:
                    return "Normally closed";
                default:
                    return string.Empty;
            }
        }

        private string GetCommTestResult(List<ValidationData> valList, int valueAddress, int valueIndex)
        {
            // The fixed value, measured value and tolerance sit at the base address, +2 and +4, in
            // the row's sub-validation (valueIndex).
            var fixedData = valList.Find(data => data.Address == valueAddress && data.Sub == valueIndex);
            var measuredData = valList.Find(data => data.Address == valueAddress + 2 && data.Sub == valueIndex);
            var toleranceData = valList.Find(data => data.Address == valueAddress + 4 && data.Sub == valueIndex);
            if (fixedData.value == null || measuredData.value == null || toleranceData.value == null)
            {
                return ReportHelper.MissingRegisterDisplay;
            }

            // The values are decimals, so float rounding does not shift the boundary case. A NaN
            // or infinite float makes the conversion throw OverflowException.
            decimal fixedValue = (decimal)GetFloatValue(fixedData);
            decimal measuredValue = (decimal)GetFloatValue(measuredData);
            decimal tolerance = (decimal)GetFloatValue(toleranceData);

            // For example, fixed 4.00, measured 4.03 and tolerance 0.05 give a difference of 0.03,
            // which is "Passed". Measured 4.10 gives "Failed".
            if (Math.Abs(measuredValue - fixedValue) <= tolerance)
            {
                return "Passed";
            }

            return "Failed";
        }

        /// <summary>
        /// Reads the first four bytes from ReportHelper.GetByteArray as an IEEE single, in the
        /// machine's byte order.
        /// </summary>
        private float GetFloatValue(ValidationData data)
        {
            return BitConverter.ToSingle(ReportHelper.GetByteArray(data, 0), 0);
        }

        /// <summary>
        /// This looks up the register by address and sub-validation and decodes it by statusType. A
        /// missing register (null value) always yields "---" before any decoding.
        /// </summary>
        private string GetStatusValue(List<ValidationData> valList, int address, int startIndex, Validation.StatusType statusType, string device = "", int valueIndex = 0)
        {
            var item = valList.Find(data => data.Address == address && data.Sub == valueIndex);
            if (item.value == null)
            {
                return "---";
            }

            // For CorrelationPoint*, device is passed but ignored in the decoding path shown here.
            uint value = GetStatusAsHexValue(startIndex, item);
            // Only the AnalogOutput and calibration-point cases use the device argument.
            // SensorStatus passes the raw value to SensorStatusConverter, and unlisted types give
            // "---".
            switch (statusType)
            {
                case Validation.StatusType.AnalogError:
                    return GetAnalogLimitStatus(value, Validation.StatusType.AnalogError);
                case Validation.StatusType.AnalogMode:
                    return GetAnalogMode(value);
                case Validation.StatusType.AnalogOutput:
                    return GetAnalogOutputStatus(device, value);
                case Validation.StatusType.AnalogWarning:
                    return GetAnalogLimitStatus(value, Validation.StatusType.AnalogWarning);
                case Validation.StatusType.CalibrationCp1Status:
                case Validation.StatusType.CalibrationCp2Status:
                    return GetCalibrationPointStatus(statusType, device, value);
                case Validation.StatusType.CalibrationCp1StatusTs2:
                case Validation.StatusType.CalibrationCp2StatusTs2:
                    return GetCalibrationPointStatusTs2(device, value);
                case Validation.StatusType.CalibrationCp6StatusTs2:
                    return GetProductCalibrationStatusTs2(value);
                case Validation.StatusType.CalibrationCp6Status:
                    return GetProductCalibrationStatus(value);
                case Validation.StatusType.CommunicationStatus:
                    return GetTestResult(value);
                case Validation.StatusType.DigitalCommunicationRate:
                    return GetCommunicationRate(value);
                case Validation.StatusType.DigitalParity:
                    return GetParity(value);
                case Validation.StatusType.DigitalStop:
                    return GetStopBits(value);
                case Validation.StatusType.SensorStatus:
                    return SensorStatusConverter.GetSensorStatusBy(value);
                case Validation.StatusType.VerificationStatus:
                    return GetTestResult(value);
                case Validation.StatusType.CorrelationPointStatus:
                    return OfflineCorrelationReportHelper.GetStatus(value);
                case Validation.StatusType.CorrelationPointError:
                    return OfflineCorrelationReportHelper.GetMessages(value);
                default:
                    return "---";
            }
        }

        /// <summary>
        /// Looks only at bits 24 to 28 and lists every set bit as Warning, Error, On, Stopped or OK
        /// in that order. For example, 0x14000000 gives "On, OK". If none of the five bits is set,
        /// the result is "Off".
        /// </summary>
        private string GetProductCalibrationStatus(uint value)
        {
            value &= 0x1F000000u;
            string result = string.Empty;
            if ((value & 0x01000000u) > 0u)
            {
                result = AppendStatus(result, "Warning");
            }

            if ((value & 0x02000000u) > 0u)
            {
                result = AppendStatus(result, "Error");
            }

            if ((value & 0x04000000u) > 0u)
            {
                result = AppendStatus(result, "On");
            }

            if ((value & 0x08000000u) > 0u)
            {
                result = AppendStatus(result, "Stopped");
            }

            if ((value & 0x10000000u) > 0u)
            {
                result = AppendStatus(result, "OK");
            }

            if ((value & 0x1F000000u) == 0u)
            {
                return "Off";
            }

            if (result != string.Empty)
            {
                return result;
            }

            return "Unknown";
        }

        /// <summary>
        /// Joins statuses with ", ". For example, "Warning" plus "OK" gives "Warning, OK", and an
        /// empty current text gives just the new status.
        /// </summary>
        private string AppendStatus(string current, string status)
        {
            if (current != string.Empty)
            {
                current += ", ";
            }

            current += status;
            return current;
        }

        /// <summary>
        /// Bits 14 and 15 add Warning and Error. Bits 28, 29 and 30 add On, Stopped and OK. If none
        /// of bits 28 to 30 is set, "Off" is appended, so 0x4000 gives "Warning, Off" and 0 gives
        /// "Off".
        /// </summary>
        private string GetProductCalibrationStatusTs2(uint value)
        {
            string result = string.Empty;
            if ((value & 0x4000u) > 0u)
            {
                result += "Warning";
            }

            if ((value & 0x8000u) > 0u)
            {
                result = AppendStatus(result, "Error");
            }

            if ((value & 0x10000000u) > 0u)
            {
                result = AppendStatus(result, "On");
            }

            if ((value & 0x20000000u) > 0u)
            {
                result = AppendStatus(result, "Stopped");
            }

            if ((value & 0x40000000u) > 0u)
            {
                result = AppendStatus(result, "OK");
            }

            if ((value & 0x70000000u) == 0u)
            {
                result = AppendStatus(result, "Off");
            }

            return result;
        }

        /// <summary>
        /// Decodes a two-sensor calibration status that should have a single bit set. Devices
        /// starting with the OD600 or UniversalMix codes first have the value masked to its low 14
        /// bits, and each has one special code checked before the common table. A value with
        /// several bits set falls to the default case.
        /// </summary>
        private string GetCalibrationPointStatusTs2(string device, uint value)
        {
            if (device.ToUpper().StartsWith(OD600))
            {
                // For example, an OD600 value of 0x10040 is masked to 64 and reads "Temperature
                // out of range".
                value &= 0x3FFFu;
                if (value == 32u)
                {
                    return "Zero point not set";
                }
            }

            if (device.ToUpper().StartsWith(UniversalMix))
            {
                value &= 0x3FFFu;
                // For MIX devices, 4096 means "Reference not set" and returns before the common
                // table, where the same code would read "Offset out of range".
                if (value == 4096u)
                {
                    return "Reference not set";
                }
            }

            switch (value)
            {
                case 0:
                    return "Passed";
                case 64:
                    return "Temperature out of range";
                case 128:
                    return "Signal out of range";
                case 256:
                    return "Signal unstable";
                case 512:
                    return "Temperature unstable";
                case 1024:
                    return "Drift too high";
                case 2048:
                    return "Slope out of range";
                case 4096:
                    return "Offset out of range";
                case 8192:
                    return "Timeout";
                case 16384:
                    return "Warning";
                case 32768:
                    return "Error";
                case 65536:
                    return "Aborted";
                case 131072:
                case 262144:
                    return "Sensor failure";
                default:
                    return "Unknown: " + device;
            }
        }

        /// <summary>
        /// Decodes first-sensor calibration statuses. CP1 keeps the low byte and bit 31. CP2 moves
        /// its second byte down and keeps bit 30. The result is then matched by device code.
        /// </summary>
        private string GetCalibrationPointStatus(Validation.StatusType statusType, string device, uint value)
        {
            switch (statusType)
            {
                case Validation.StatusType.CalibrationCp1Status:
                    value &= 0x800000FFu;
                    break;
                case Validation.StatusType.CalibrationCp2Status:
                    // For example, a CP2 value of 0x00001000 becomes 0x10 = 16, which reads
                    // "Offset out of range" for a known device.
                    value = ((value & 0xFF00u) >> 8) + (value & 0x40000000u);
                    break;
            }

            // The device here is the first three characters of SensorType, matched against six
            // constants. A zero status reads "Passed" only for those devices.
            bool isKnownDevice = device == HammiX || device == OD600 || device == UniversalGMP || device == Hammi2X || device == ArcWi1InVitro || device == Hammi2Co2;

            if (value == 0u)
            {
                return isKnownDevice ? "Passed" : "Unknown: " + device;
            }

            // Either kept high bit means "Calibration failed", whatever the low bits hold. For
            // example, CP1 0x80000004 reports failure, not "Signal unstable".
            if ((value & 0xC0000000u) > 0u)
            {
                return "Calibration failed";
            }

            // Only single-bit values have texts. Combined bits such as 3 give "---".
            switch (value)
            {
                case 1:
                    if (device == HammiX)
                    {
                        return "Temperature out of range";
                    }

                    if (device == UniversalGMP)
                    {
                        return "Temperature out of range (sensor)";
                    }

                    if (device == ArcWi1InVitro)
                    {
                        return statusType == Validation.StatusType.CalibrationCp1Status ? "Signal out of range" : "Temperature out of range";
                    }

                    return "Unknown: " + device;
                case 2:
                    if (device == HammiX)
                    {
                        return "Signal out of range";
                    }

                    if (device == OD600 || device == UniversalGMP || device == Hammi2X || device == ArcWi1InVitro || device == Hammi2Co2)
                    {
                        return "Signal out of range (sensor)";
                    }

                    return "Unknown: " + device;
                case 4:
                    return isKnownDevice ? "Signal unstable" : "Unknown: " + device;
                case 8:
                    return isKnownDevice ? "Temperature unstable" : "Unknown: " + device;
                case 16:
                    return isKnownDevice ? "Offset out of range" : "Unknown: " + device;
                case 32:
                    if (device == HammiX)
                    {
                        return "Drift too high";
                    }

                    if (device == OD600)
                    {
                        return "Drift too high (optical)";
                    }

                    if (device == UniversalGMP)
                    {
                        return "Drift too high (GMP)";
                    }

                    if (device == Hammi2X)
                    {
                        return "Drift too high (sensor)";
                    }

                    if (device == ArcWi1InVitro || device == Hammi2Co2)
                    {
                        return "Drift too high (probe)";
                    }

                    return "Unknown: " + device;
                case 64:
                    if (device == HammiX)
                    {
                        return "Slope out of range";
                    }

                    if (device == OD600)
                    {
                        return "Slope out of range (optical)";
                    }

                    if (device == UniversalGMP)
                    {
                        return "Slope out of range (GMP)";
                    }

                    if (device == Hammi2X)
                    {
                        return "Slope out of range (sensor)";
                    }

                    if (device == ArcWi1InVitro || device == Hammi2Co2)
                    {
                        return "Slope out of range (probe)";
                    }

                    return "Unknown: " + device;
                case 128:
                    return isKnownDevice ? "Timeout" : "Unknown: " + device;
                default:
                    return "---";
            }
        }

        /// <summary>
        /// Names the measurement an analog output is assigned to. Value 1 is resolved by device, 2
        /// has its own text, 32 means "NONE", and anything else reports the raw value.
        /// FillAnalogOutputs checks for "NONE" when it picks the unit register.
        /// </summary>
        private string GetAnalogOutputStatus(string device, uint value)
        {
            switch (value)
            {
                case 1:
                    if (device == Universal || device == HammiX || device == OD600)
                    {
                        return "Hammi";
                    }

                    if (device == UniversalGMP)
                    {
                        return "Universal GMP";
                    }

                    if (device == Hammi2X)
                    {
                        return "Hammi2";
                    }

                    if (device == ArcWi1InVitro || device == Hammi2Co2)
                    {
                        return "ArcWi1 InVitro";
                    }

                    if (device == "ArcWi1")
                    {
                        return "ArcWi1 InVitro SU";
                    }

                    if (device == "HC2")
                    {
                        return "CO2 Sensor";
                    }

                    if (device == "OD600")
                    {
                        return "Optical Density";
                    }

                    if (device == UniversalMix || device == "Universal MIX")
                    {
                        return "Universal MIX";
                    }

                    return "Unknown: " + device;
                case 32:
                    return "NONE";
                case 2:
                    if (device == "Universal MIX")
                    {
                        return "Universal MIX Temperature";
                    }

                    return "ArcWi1 InVitro";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// Warnings use bits 16 and 17, errors bits 0 and 1. If the bits for the requested kind are
        /// clear, the result is "Disabled". Otherwise low is checked before high, so for example
        /// error 0x2 gives "High" and warning 0x10000 gives "Low".
        /// </summary>
        private string GetAnalogLimitStatus(uint value, Validation.StatusType statusType)
        {
            if (statusType == Validation.StatusType.AnalogWarning && !IsBitSet(value, 16) && !IsBitSet(value, 17))
            {
                return "Disabled";
            }

            if (statusType == Validation.StatusType.AnalogError && !IsBitSet(value, 0) && !IsBitSet(value, 1))
            {
                return "Disabled";
            }

            if (IsBitSet(value, 0) || IsBitSet(value, 16))
            {
                return "Low";
            }

            if (IsBitSet(value, 1) || IsBitSet(value, 17))
            {
                return "High";
            }

            return "Unknown: " + value.ToString();
        }

        /// <summary>
        /// Widens to long before shifting, so positions up to 63 work without the int shift
        /// wrap-around.
        /// </summary>
        public bool IsBitSet(uint bitValue, int position)
        {
            return ((long)bitValue & (1L << position)) != 0L;
        }

        /// <summary>
        /// Only the listed single values have names. Combinations or other values read "Unknown: "
        /// with the raw number.
        /// </summary>
        private string GetAnalogMode(uint value)
        {
            switch (value)
            {
                case 0:
                    return "Disabled";
                case 1:
                    return "Current value";
                case 2:
                    return "Hold last value";
                case 4:
                    return "Fixed value";
                case 256:
                    return "Off";
                case 512:
                    return "On";
                case 1024:
                    return "Test mode";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// Used for both communication and verification statuses. Only 0 and 1 have meaning, and
        /// every other value reads "Not tested".
        /// </summary>
        private string GetTestResult(uint value)
        {
            switch (value)
            {
                case 0:
                    return "Failed";
                case 1:
                    return "Passed";
                default:
                    return "Not tested";
            }
        }

        /// <summary>
        /// Only the second byte is looked at: 0 means one stop bit and 0x0400 two. For example,
        /// 0x0401 gives "2", while 0x0200 gives "Unknown: 512".
        /// </summary>
        private string GetStopBits(uint value)
        {
            switch (value & 0xFF00u)
            {
                case 0:
                    return "1";
                case 1024:
                    return "2";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// Only the third byte is looked at: 0 means none, 0x10000 even and 0x20000 odd.
        /// </summary>
        private string GetParity(uint value)
        {
            switch (value & 0xFF0000u)
            {
                case 0:
                    return "None";
                case 65536:
                    return "Even";
                case 131072:
                    return "Odd";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// The whole value is the rate index from 0 to 7. No mask is applied, so other bits in the
        /// register would lead to "Unknown".
        /// </summary>
        private string GetCommunicationRate(uint value)
        {
            switch (value)
            {
                case 0:
                    return "1200";
                case 1:
                    return "2400";
                case 2:
                    return "4800";
                case 3:
                    return "9600";
                case 4:
                    return "19200";
                case 5:
                    return "38400";
                case 6:
                    return "57600";
                case 7:
                    return "115200";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// Turns a status register into a number. A two-byte value is reversed on little-endian
        /// machines, so its bytes are always read big-endian: 0x12, 0x34 gives 0x1234. Any other
        /// length takes four bytes from startIndex and passes them to ReportHelper.GetInteger.
        /// </summary>
        public uint GetStatusAsHexValue(int startIndex, ValidationData item)
        {
            uint result;
            if (item.value.Length == 2)
            {
                byte[] bytes = new byte[2];
                // A two-byte value only works with startIndex 0. Any larger start, or a four-byte
                // read past the end of the value, makes Array.Copy throw ArgumentException.
                Array.Copy(item.value, startIndex, bytes, 0, 2);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }

                result = BitConverter.ToUInt16(bytes, 0);
            }
            else
            {
                byte[] bytes = new byte[4];
                Array.Copy(item.value, startIndex, bytes, 0, 4);
                result = ReportHelper.GetInteger(bytes);
            }

            return result;
        }

        /// <summary>
        /// Maps the control mode: 0 Off, 1 Manual, 2 Automatic. Anything else reports the raw
        /// value.
        /// </summary>
        private string ConvertControlParam(uint value)
        {
            switch (value)
            {
                case 0:
                    return "Off";
                case 1:
                    return "Manual";
                case 2:
                    return "Automatic";
                default:
                    return "Unknown: " + value.ToString();
            }
        }

        /// <summary>
        /// Builds the template path: the Reports/Templates folder beside the running assembly, the
        /// report-type file name and, except for ArcWiCalibration, the sensor type string plus
        /// "-SU" for single-use sensors. For example, a Communication report with SensorType "---"
        /// resolves to ".../Reports/Templates/reportCTE.xlsx".
        /// </summary>
        public string GetReportTemplatePath(Validation validation)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Reports", "Templates") + Path.DirectorySeparatorChar;

            path += GetFileName(validation.ReportType);

            // A missing sensor type, empty or "---", skips both the sensor suffix and the
            // single-use suffix.
            if (string.IsNullOrEmpty(validation.SensorType) || validation.SensorType == "---")
            {
                return path + ".xlsx";
            }

            if (validation.ReportType != Validation.ValidationType.ArcWiCalibration)
            {
                path += validation.GetSensorTypeString();
                if (validation.IsSingleUse)
                {
                    path += "-SU";
                }
            }

            return path + ".xlsx";
        }

        /// <summary>
        /// Maps each report type to its template base name. An unmapped type throws
        /// ArgumentOutOfRangeException, which is logged as a warning and rethrown to the caller
        /// with its stack intact.
        /// </summary>
        private string GetFileName(Validation.ValidationType reportType)
        {
            try
            {
                switch (reportType)
                {
                    case Validation.ValidationType.Configuration:
                        return "reportCHG";
                    case Validation.ValidationType.Communication:
                        return "reportCTE";
                    case Validation.ValidationType.UserList:
                        return "reportULS";
                    case Validation.ValidationType.OfflineCorrelation:
                        return "reportOCR";
                    case Validation.ValidationType.ArcWiCalibration:
                        return "reportACR";
                    case Validation.ValidationType.AuditTrail:
                        return "reportAuTr";
                    default:
                        throw new ArgumentOutOfRangeException("reportType", reportType, null);
                }
            }
            catch (Exception e)
            {
                string error = "Internal mapping problem. reportType {ReportType} not expected.";
                _reflectionLog.Value.Warning(e, error, reportType);
                throw;
            }
        }
    }
}
