using System;
using System.Collections.Generic;
using System.Data.SQLite;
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
        public List<Validation> LoadValidationList(List<string> reportIds)
        {
            var validations = new List<Validation>();
            using (Lock())
            using (var command = InCommand("SELECT * FROM Reports WHERE Id IN ({0}) ORDER BY Id", reportIds))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var id = reader.GetInt64(reader.GetOrdinal("Id"));
                    var timestamp = reader.GetDatetimeOrNull("Timestamp") ?? default;
                    var approved = reader.GetDatetimeOrNull("ApproveTimeStamp");
                    var unitMap = reader.GetStringOrNull("UnitMap");
                    validations.Add(new Validation(reader.GetStringOrNull("SensorType"))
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
                    });
                }
            }

            return validations;
        }

        /// <summary>
        /// The register data stored with a report (the ReportData rows SaveReport writes).
        /// </summary>
        public List<ValidationData> LoadValidationData(long reportId)
        {
            var data = new List<ValidationData>();
            using (Lock())
            using (var command = new SQLiteCommand("SELECT Register, DataSource, SubValidationNumber, Value FROM ReportData WHERE ReportId = @ReportId ORDER BY Id", SqliteConnection))
            {
                command.Parameters.AddWithValue("@ReportId", reportId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        data.Add(new ValidationData(
                            reader.GetInt32(0),
                            (byte)reader.GetInt32(1),
                            reader.GetInt32(2),
                            reader.IsDBNull(3) ? null : (byte[])reader.GetValue(3)));
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// The unit maps of the sensors the given reports were made of.
        /// </summary>
        public List<ReportUnitMap> LoadReportUnitMaps(List<string> reportIds)
        {
            var maps = new List<ReportUnitMap>();
            using (Lock())
            using (var command = InCommand("SELECT * FROM ReportUnitMap WHERE SensorId IN (SELECT SensorId FROM Reports WHERE Id IN ({0})) ORDER BY Id", reportIds))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    maps.Add(new ReportUnitMap
                    {
                        Id = reader.GetInt64(reader.GetOrdinal("Id")),
                        SensorId = reader.GetStringOrNull("SensorId"),
                        SensorType = reader.GetStringOrNull("SensorType"),
                        MeasuringPoint = reader.GetStringOrNull("MeasuringPoint"),
                        UnitMap = reader.GetStringOrNull("UnitMap"),
                    });
                }
            }

            return maps;
        }

        /// <summary>
        /// Stores each map as the one map of its sensor.
        /// </summary>
        public bool SaveReportUnitMaps(List<ReportUnitMap> reportUnitMaps)
        {
            using (Lock())
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                foreach (var map in reportUnitMaps)
                {
                    using (var delete = new SQLiteCommand("DELETE FROM ReportUnitMap WHERE SensorId = @SensorId", SqliteConnection, transaction))
                    {
                        delete.Parameters.AddWithValue("@SensorId", map.SensorId);
                        delete.ExecuteNonQuery();
                    }

                    using (var insert = new SQLiteCommand("INSERT INTO ReportUnitMap (SensorId, SensorType, MeasuringPoint, UnitMap) VALUES (@SensorId, @SensorType, @MeasuringPoint, @UnitMap)", SqliteConnection, transaction))
                    {
                        insert.Parameters.AddWithValue("@SensorId", map.SensorId);
                        insert.Parameters.AddWithValue("@SensorType", map.SensorType);
                        insert.Parameters.AddWithValue("@MeasuringPoint", map.MeasuringPoint);
                        insert.Parameters.AddWithValue("@UnitMap", map.UnitMap);
                        insert.ExecuteNonQuery();
                    }
                }

                transaction.Commit();
            }

            return true;
        }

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

        private string ReportListInfo(long reportId, string column)
        {
            using (Lock())
            using (var command = new SQLiteCommand("SELECT " + column + " FROM ReportListInfos WHERE ReportId = @ReportId", SqliteConnection))
            {
                command.Parameters.AddWithValue("@ReportId", reportId);
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// A command whose "{0}" is an IN list of one parameter per report id.
        /// </summary>
        private SQLiteCommand InCommand(string sql, List<string> reportIds)
        {
            var names = reportIds.Select((id, i) => "@Id" + i).ToList();
            var command = new SQLiteCommand(string.Format(sql, string.Join(", ", names)), SqliteConnection);
            for (var i = 0; i < names.Count; i++)
            {
                command.Parameters.AddWithValue(names[i], long.Parse(reportIds[i]));
            }

            return command;
        }
    }
}
