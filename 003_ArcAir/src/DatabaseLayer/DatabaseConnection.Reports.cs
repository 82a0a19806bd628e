using System;
using System.Collections.Generic;
using System.Linq;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.Common;
using Newtonsoft.Json;
using Quasavel.GMP.ARCLink.ArcFileHandler;

namespace ArcAir.DatabaseLayer
{
    /// <summary>
    /// What the report pipeline reads: stored reports as validations, their register data, the lists
    /// of user-list and audit-trail reports, and the per-sensor unit maps.
    /// </summary>
    public partial class DatabaseConnection
    {
        public List<Validation> LoadValidationList(List<string> reportIds) => Locked(() =>
            Query(InList("SELECT * FROM Reports WHERE Id IN ({0}) ORDER BY Id", reportIds, out var parameters), reader =>
            {
                var id = reader.GetInt64(reader.GetOrdinal("Id"));
                var timestamp = reader.GetDatetimeOrNull("Timestamp") ?? default;
                var approved = reader.GetDatetimeOrNull("ApproveTimeStamp");
                var unitMap = reader.GetStringOrNull("UnitMap");
                return new Validation(reader.GetStringOrNull("SensorType"))
                {
                    ID = id,
                    ReportId = id,
                    ReportType = (Validation.ValidationType)(reader.GetIntOrNull("ReportType") ?? 0),
                    TimeStamp = timestamp,
                    TimeStampStr = timestamp.ToUiCultureString(),
                    ApproveTimeStamp = approved ?? default,
                    ApproveTimeStampStr = approved?.ToUiCultureString(),
                    ApprovedBy = reader.GetStringOrNull("ApprovedBy"),
                    UserID = reader.GetStringOrNull("UserId"),
                    UserName = reader.GetStringOrNull("UserName"),
                    SensorID = reader.GetStringOrNull("SensorId"),
                    MeasuringPoint = reader.GetStringOrNull("MeasuringPoint"),
                    ArcViewSN = reader.GetStringOrNull("ArcViewSn"),
                    Printed = reader.GetIntOrNull("Printed") == 1,
                    Viewed = reader.GetIntOrNull("Viewed") == 1,
                    IsSingleUse = reader.GetIntOrNull("IsSingleUse") == 1,
                    IsInAirVerification = reader.GetIntOrNull("IsInAirVerification") == 1,
                    CurrentDate = DateTime.Now,
                    UnitMap = string.IsNullOrEmpty(unitMap) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(unitMap),
                };
            }, parameters));

        /// <summary>
        /// The register data stored with a report (the ReportData rows SaveReport writes).
        /// </summary>
        public List<ValidationData> LoadValidationData(long reportId) => Locked(() =>
            Query("SELECT Register, DataSource, SubValidationNumber, Value FROM ReportData WHERE ReportId = @ReportId ORDER BY Id",
                reader => new ValidationData(
                    reader.GetInt32(0),
                    (byte)reader.GetInt32(1),
                    reader.GetInt32(2),
                    reader.IsDBNull(3) ? null : (byte[])reader.GetValue(3)),
                ("@ReportId", reportId)));

        /// <summary>
        /// The unit maps of the sensors the given reports were made of.
        /// </summary>
        public List<ReportUnitMap> LoadReportUnitMaps(List<string> reportIds) => Locked(() =>
            Query(InList("SELECT * FROM ReportUnitMap WHERE SensorId IN (SELECT SensorId FROM Reports WHERE Id IN ({0})) ORDER BY Id", reportIds, out var parameters),
                reader => new ReportUnitMap
                {
                    Id = reader.GetInt64(reader.GetOrdinal("Id")),
                    SensorId = reader.GetStringOrNull("SensorId"),
                    SensorType = reader.GetStringOrNull("SensorType"),
                    MeasuringPoint = reader.GetStringOrNull("MeasuringPoint"),
                    UnitMap = reader.GetStringOrNull("UnitMap"),
                }, parameters));

        /// <summary>
        /// Stores each map as the one map of its sensor.
        /// </summary>
        public bool SaveReportUnitMaps(List<ReportUnitMap> reportUnitMaps) => Locked(() =>
        {
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                foreach (var map in reportUnitMaps)
                {
                    Execute("DELETE FROM ReportUnitMap WHERE SensorId = @SensorId", ("@SensorId", map.SensorId));
                    Execute("INSERT INTO ReportUnitMap (SensorId, SensorType, MeasuringPoint, UnitMap) VALUES (@SensorId, @SensorType, @MeasuringPoint, @UnitMap)",
                        ("@SensorId", map.SensorId), ("@SensorType", map.SensorType), ("@MeasuringPoint", map.MeasuringPoint), ("@UnitMap", map.UnitMap));
                }

                transaction.Commit();
            }

            return true;
        });

        /// <summary>
        /// The list a user-list or audit-trail report holds (its ReportListInfos.CurrentList, JSON). The
        /// flag the callers pass (true for audit-trail events) is not needed to read it.
        /// </summary>
        public List<T> FetchReportListBy<T>(long reportId, bool isEventLog)
        {
            var list = ReportListInfo(reportId, "CurrentList");
            return string.IsNullOrEmpty(list) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(list);
        }

        public string FetchReportListHintBy(long reportId)
        {
            return ReportListInfo(reportId, "HintText");
        }

        private string ReportListInfo(long reportId, string column) =>
            Scalar("SELECT " + column + " FROM ReportListInfos WHERE ReportId = @ReportId", ("@ReportId", reportId)) as string;

        /// <summary>
        /// The sql with its "{0}" replaced by an IN list of one parameter per report id.
        /// </summary>
        private static string InList(string sql, List<string> reportIds, out (string Name, object Value)[] parameters)
        {
            parameters = reportIds.Select((id, i) => ("@Id" + i, (object)long.Parse(id))).ToArray();
            return string.Format(sql, string.Join(", ", parameters.Select(p => p.Name)));
        }
    }
}
