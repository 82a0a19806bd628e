/*
 * Stores and reads weld-sensor scan records, per-sensor logging setups and per-sensor chart axis
 * settings in SQLite through the shared DatabaseConnection. Every method builds its own
 * parameterized command on that connection's SqliteConnection. Scan rows are written whole by
 * SaveWeldetixData, read back per logging id by GetWeldetixLogData, and later patched by
 * SaveWeldetixComment and SaveWeldetixEvents, which locate rows by timestamp. Logging setups are
 * saved with a save-time stamp and read either by id or as the newest per raw sensor id, both
 * through one private row mapper. Event lists and nested scan data are kept as JSON text columns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SQLite;
using ArcAir.Models;
using Newtonsoft.Json;
using Serilog;
using Arc.Communication.Common.Data;

namespace ArcAir.DatabaseLayer.Queries
{
    public class WeldetixChartQuery
    {
        /// <summary>
        /// Created on first use from Serilog's static Log.ForContext; PublicationOnly lets racing
        /// threads each build a logger but keeps only the first one published. Only the catch in
        /// GetLastWeldetixLoggingConfigurationBy writes to it.
        /// </summary>
        private static Lazy<ILogger> LazyAnotarLogger = new Lazy<ILogger>(Log.ForContext<WeldetixChartQuery>, LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Public and settable, so replacing it redirects every later query; its SqliteConnection
        /// must be open when a method runs.
        /// </summary>
        public DatabaseConnection DatabaseConnection { get; set; }

        public WeldetixChartQuery(DatabaseConnection databaseConnection)
        {
            DatabaseConnection = databaseConnection;
        }

        /// <summary>
        /// The synchronous insert runs inside Task.Run, so awaiting callers are not blocked while
        /// SQLite writes.
        /// </summary>
        public async Task SaveWeldetixData(WeldetixSensorScanData weldetixSensorScanData)
        {
            await Task.Run(() =>
            {
                var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
                // INSERT OR REPLACE deletes any existing row that clashes on a unique constraint
                // and inserts this one, so saving the same record twice leaves one row. Each
                // column name has a matching @ name in the VALUES list and a parameter added
                // below; a new column needs all three edits.
                sqliteCmd.CommandText = "INSERT OR REPLACE INTO weldetixData (weldetixLoggingId, timestamp, measuringPoint, pmc1Name, pmc1Value, pmc1Min, pmc1Max, pmc1Unit, pmcStatus, pmc6Value, pmc6Min, pmc6Max, pmc6Unit, comment, events, weldetixData) VALUES (@weldetixLoggingId, @timestamp, @measuringPoint, @pmc1Name, @pmc1Value, @pmc1Min, @pmc1Max, @pmc1Unit, @pmcStatus, @pmc6Value, @pmc6Min, @pmc6Max, @pmc6Unit, @comment, @events, @weldetixData)";
                // The Guid is stored as text; GetWeldetixLogData turns it back with new Guid, so the
                // column must keep a Guid string format.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@weldetixLoggingId", weldetixSensorScanData.WeldetixLoggingId.ToString()));
                // Timestamp is bound as a DateTime, read back with DateTime.Parse on the stored
                // text, and used by SaveWeldetixComment and SaveWeldetixEvents to find rows, so
                // its stored form must stay stable.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@timestamp", weldetixSensorScanData.Timestamp));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@measuringPoint", weldetixSensorScanData.MeasuringPoint));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1Name", weldetixSensorScanData.Pmc1Name));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1Value", weldetixSensorScanData.Pmc1Value));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1Min", weldetixSensorScanData.Pmc1Min));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1Max", weldetixSensorScanData.Pmc1Max));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1Unit", weldetixSensorScanData.Pmc1Unit));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmcStatus", weldetixSensorScanData.PmcStatus));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6Value", weldetixSensorScanData.Pmc6Value));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6Min", weldetixSensorScanData.Pmc6Min));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6Max", weldetixSensorScanData.Pmc6Max));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6Unit", weldetixSensorScanData.Pmc6Unit));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@comment", weldetixSensorScanData.Comment));
                // A null Events list stores SQL NULL, which GetWeldetixLogData reads back as an
                // empty list.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@events", GetSerializedEvents(weldetixSensorScanData.Events)));
                // The whole WeldetixData object is kept as one JSON text column and is deserialized
                // as WeldetixData on read.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@weldetixData", JsonConvert.SerializeObject(weldetixSensorScanData.WeldetixData)));
                // The affected-row count is discarded, so callers cannot tell whether a row was
                // inserted or replaced.
                sqliteCmd.ExecuteNonQuery();
                sqliteCmd.Dispose();
            });
        }

        /// <summary>
        /// Returns every scan row for one logging id in reader order, or an empty list when none
        /// match. The id is compared as text with the value written by Guid.ToString(), the
        /// lowercase hyphenated form. Unlike the save, the query runs on the caller's thread up to
        /// the first ReadAsync.
        /// </summary>
        public async Task<List<WeldetixSensorScanData>> GetWeldetixLogData(string id)
        {
            List<WeldetixSensorScanData> weldetixSensorScanDataList = new List<WeldetixSensorScanData>();

            var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
            sqliteCmd.CommandText = "SELECT * FROM weldetixData WHERE weldetixLoggingId = @weldetixLoggingId;";
            sqliteCmd.Parameters.Add(new SQLiteParameter("@weldetixLoggingId", id));
            SQLiteDataReader sqliteDatareader = sqliteCmd.ExecuteReader();
            // Each column is turned back into the type SaveWeldetixData bound; the Guid and
            // DateTime are parsed from text, so a null or malformed weldetixLoggingId or timestamp
            // throws and ends the whole read.
            while (await sqliteDatareader.ReadAsync())
            {
                // Json.NET fills an ArrayList with untyped values, so event objects come back as
                // JObject and numbers as long or double rather than their original types. A null
                // WeldetixData was saved as the JSON text null, which deserializes back to null.
                WeldetixSensorScanData weldetixSensorScanData = new WeldetixSensorScanData
                {
                    WeldetixLoggingId = new Guid(sqliteDatareader.GetStringOrNull("weldetixLoggingId")),
                    Timestamp = DateTime.Parse(sqliteDatareader.GetStringOrNull("timestamp")),
                    MeasuringPoint = sqliteDatareader.GetStringOrNull("measuringPoint"),
                    Pmc1Name = sqliteDatareader.GetStringOrNull("pmc1Name"),
                    Pmc1Value = sqliteDatareader.GetValue<float>("pmc1Value"),
                    Pmc1Min = sqliteDatareader.GetValue<float>("pmc1Min"),
                    Pmc1Max = sqliteDatareader.GetValue<float>("pmc1Max"),
                    Pmc1Unit = sqliteDatareader.GetStringOrNull("pmc1Unit"),
                    PmcStatus = sqliteDatareader.GetValue<uint>("pmcStatus"),
                    Pmc6Value = sqliteDatareader.GetValue<float>("pmc6Value"),
                    Pmc6Min = sqliteDatareader.GetValue<float>("pmc6Min"),
                    Pmc6Max = sqliteDatareader.GetValue<float>("pmc6Max"),
                    Pmc6Unit = sqliteDatareader.GetStringOrNull("pmc6Unit"),
                    Comment = sqliteDatareader.GetStringOrNull("comment"),
                    Events = sqliteDatareader.GetStringOrNull("events") == null ? new ArrayList() : JsonConvert.DeserializeObject<ArrayList>(sqliteDatareader.GetStringOrNull("events")),
                    WeldetixData = JsonConvert.DeserializeObject<WeldetixData>(sqliteDatareader.GetStringOrNull("weldetixData"))
                };
                weldetixSensorScanDataList.Add(weldetixSensorScanData);
            }
            sqliteDatareader.Close();
            sqliteDatareader.Dispose();
            sqliteCmd.Dispose();
            return weldetixSensorScanDataList;
        }

        /// <summary>
        /// Updates the comment on every row whose timestamp equals weldetixData.Timestamp, across
        /// all logging ids; no match is not an error, since the affected-row count is ignored, and
        /// other columns stay unchanged.
        /// </summary>
        public async Task SaveWeldetixComment(WeldetixSensorScanData weldetixData)
        {
            var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
            sqliteCmd.CommandText = "UPDATE weldetixData SET comment = @comment WHERE timestamp = @timestamp;";
            sqliteCmd.Parameters.Add(new SQLiteParameter("@comment", weldetixData.Comment));
            // Equality is tested on the value as the provider stores it, so the Timestamp must be
            // the one saved with the row; a time differing in any stored digit matches nothing.
            sqliteCmd.Parameters.Add(new SQLiteParameter("@timestamp", weldetixData.Timestamp));
            await sqliteCmd.ExecuteNonQueryAsync();
            sqliteCmd.Dispose();
        }

        /// <summary>
        /// Matches rows by timestamp like SaveWeldetixComment. A null Events list writes NULL, which
        /// reads back as an empty list.
        /// </summary>
        public async Task SaveWeldetixEvents(WeldetixSensorScanData weldetixData)
        {
            var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
            sqliteCmd.CommandText = "UPDATE weldetixData SET events = @events WHERE timestamp = @timestamp;";
            // The whole list replaces the stored events; entries are not merged with what is
            // already there.
            sqliteCmd.Parameters.Add(new SQLiteParameter("@events", GetSerializedEvents(weldetixData.Events)));
            sqliteCmd.Parameters.Add(new SQLiteParameter("@timestamp", weldetixData.Timestamp));
            await sqliteCmd.ExecuteNonQueryAsync();
            sqliteCmd.Dispose();
        }

        /// <summary>
        /// Writes one logging setup with its Id stored as Guid text, which
        /// GetWeldetixLoggingConfiguration later matches.
        /// </summary>
        public async Task<bool> SaveWeldetixLoggingConfiguration(WeldetixLoggingConfiguration weldetixLoggingConfiguration)
        {
            using (var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand())
            {
                // INSERT OR REPLACE makes a later save that clashes on a unique constraint
                // overwrite the earlier row instead of failing.
                sqliteCmd.CommandText = "INSERT OR REPLACE INTO weldetixLoggingConfiguration (id, batchName, cellFactor, cellTypeMode, comment, exportPath, fHighUnit, fHighValue, fcUnit, fcValue, loggingName, movingAverage, offset, samplingTime, serialNumber, user, createTime, rawSensorId) VALUES (@id, @batchName, @cellFactor, @cellTypeMode, @comment, @exportPath, @fHighUnit, @fHighValue, @fcUnit, @fcValue, @loggingName, @movingAverage, @offset, @samplingTime, @serialNumber, @user, @createTime, @rawSensorId)";
                sqliteCmd.Parameters.Add(new SQLiteParameter("@id", weldetixLoggingConfiguration.Id.ToString()));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@batchName", weldetixLoggingConfiguration.BatchName));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@cellFactor", weldetixLoggingConfiguration.CellFactor));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@cellTypeMode", weldetixLoggingConfiguration.CellTypeMode));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@comment", weldetixLoggingConfiguration.Comment));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@exportPath", weldetixLoggingConfiguration.ExportPath));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fHighUnit", weldetixLoggingConfiguration.FHighUnit));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fHighValue", weldetixLoggingConfiguration.FHighValue));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fcUnit", weldetixLoggingConfiguration.FcUnit));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fcValue", weldetixLoggingConfiguration.FcValue));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@loggingName", weldetixLoggingConfiguration.LoggingName));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@movingAverage", weldetixLoggingConfiguration.MovingAverage));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@offset", weldetixLoggingConfiguration.Offset));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@samplingTime", weldetixLoggingConfiguration.SamplingTime));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@serialNumber", weldetixLoggingConfiguration.SerialNumber));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@user", weldetixLoggingConfiguration.User));
                // createTime is always set to the save time in UTC, not taken from the object, so
                // the most recently saved setup for a sensor sorts first in
                // GetLastWeldetixLoggingConfigurationBy.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@createTime", DateTime.UtcNow));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@rawSensorId", weldetixLoggingConfiguration.RawSensorId));

                await sqliteCmd.ExecuteNonQueryAsync();
                sqliteCmd.Dispose();

                // True is returned whenever the statement completes; failures surface as
                // exceptions from the awaited task rather than as false.
                return true;
            }
        }

        /// <summary>
        /// Returns the setup whose id text equals weldetixLoggingId, or null when no row matches;
        /// errors are not caught here, unlike in GetLastWeldetixLoggingConfigurationBy.
        /// </summary>
        public async Task<WeldetixLoggingConfiguration> GetWeldetixLoggingConfiguration(string weldetixLoggingId)
        {
            var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
            sqliteCmd.CommandText = "SELECT * FROM weldetixLoggingConfiguration WHERE id = @id";
            sqliteCmd.Parameters.Add(new SQLiteParameter("@id", weldetixLoggingId));

            // ExecuteReader runs synchronously; only the row reads inside the mapper are awaited.
            SQLiteDataReader sqliteDatareader = sqliteCmd.ExecuteReader();
            var weldetixLoggingConfiguration = await MapWeldetixLoggingConfiguration(sqliteDatareader);
            sqliteCmd.Dispose();
            return weldetixLoggingConfiguration;
        }

        /// <summary>
        /// Finds the newest setup saved for a raw sensor id, or null. Any exception, such as a
        /// non-Guid id column, is logged as a warning and swallowed, so null can also mean the
        /// lookup failed.
        /// </summary>
        public async Task<WeldetixLoggingConfiguration> GetLastWeldetixLoggingConfigurationBy(string rawSensorId)
        {
            WeldetixLoggingConfiguration weldetixLoggingConfiguration = null;
            try
            {
                var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
                sqliteCmd.CommandText = "SELECT * FROM weldetixLoggingConfiguration WHERE rawSensorId = @rawSensorId ORDER BY createTime DESC LIMIT 1";
                // A null id is bound as an empty string because SQL = NULL is never true: with
                // null no row could match, while the empty string finds setups saved with an empty
                // rawSensorId.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@rawSensorId", rawSensorId ?? string.Empty));

                SQLiteDataReader sqliteDatareader = sqliteCmd.ExecuteReader();
                // The result is assigned only after mapping succeeds, so any exception leaves it
                // null for the return below.
                weldetixLoggingConfiguration = await MapWeldetixLoggingConfiguration(sqliteDatareader);
                sqliteCmd.Dispose();
            }
            catch (Exception e)
            {
                string message = "{Message} - {Stack}";
                object[] propertyBag = { e.Message, e.StackTrace };

                // Serilog fills the {Message} and {Stack} template holes from the property bag in
                // order and attaches MethodName and LineNumber as extra context properties on the
                // event.
                LazyAnotarLogger.Value.ForContext("MethodName", $"Task<WeldetixLoggingConfiguration> GetLastWeldetixLoggingConfigurationBy(String)").ForContext("LineNumber", 175).Warning(message, propertyBag);
            }
            return weldetixLoggingConfiguration;
        }

        /// <summary>
        /// Reads every row the reader yields and keeps only the last one mapped, so it returns null
        /// for no rows and the final row when several match. The reader is left for the caller to
        /// dispose. Building the Guid throws on a null or non-Guid id.
        /// </summary>
        private async Task<WeldetixLoggingConfiguration> MapWeldetixLoggingConfiguration(SQLiteDataReader sqliteDatareader)
        {
            WeldetixLoggingConfiguration weldetixLoggingConfiguration = null;
            while (await sqliteDatareader.ReadAsync())
            {
                weldetixLoggingConfiguration = new WeldetixLoggingConfiguration
                {
                    Id = new Guid(sqliteDatareader.GetValue<string>("id")),
                    BatchName = sqliteDatareader.GetValue<string>("batchName"),
                    CellFactor = sqliteDatareader.GetValue<float>("cellFactor"),
                    CellTypeMode = sqliteDatareader.GetValue<string>("cellTypeMode"),
                    Comment = sqliteDatareader.GetValue<string>("comment"),
                    ExportPath = sqliteDatareader.GetValue<string>("exportPath"),
                    FHighUnit = sqliteDatareader.GetValue<string>("fHighUnit"),
                    FHighValue = sqliteDatareader.GetValue<float>("fHighValue"),
                    FcUnit = sqliteDatareader.GetValue<string>("fcUnit"),
                    FcValue = sqliteDatareader.GetValue<float>("fcValue"),
                    LoggingName = sqliteDatareader.GetValue<string>("loggingName"),
                    MovingAverage = sqliteDatareader.GetValue<int>("movingAverage"),
                    Offset = sqliteDatareader.GetValue<float>("offset"),
                    SamplingTime = sqliteDatareader.GetValue<int>("samplingTime"),
                    SerialNumber = sqliteDatareader.GetValue<string>("serialNumber"),
                    User = sqliteDatareader.GetValue<string>("user")
                };

            }
            return weldetixLoggingConfiguration;
        }

        /// <summary>
        /// Returns the axis settings stored for one raw sensor id, or null when none exist; if
        /// several rows share the id, the last one read wins.
        /// </summary>
        public async Task<WeldetixChartConfiguration> GetWeldetixChartConfiguration(string rawSensorId)
        {
            var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand();
            sqliteCmd.CommandText = "SELECT * FROM weldetixChartConfiguration WHERE rawSensorId = @rawSensorId";
            sqliteCmd.Parameters.Add(new SQLiteParameter("@rawSensorId", rawSensorId));

            SQLiteDataReader sqliteDatareader = sqliteCmd.ExecuteReader();
            WeldetixChartConfiguration weldetixChartConfiguration = null;
            while (await sqliteDatareader.ReadAsync())
            {
                weldetixChartConfiguration = new WeldetixChartConfiguration
                {
                    RawSensorId = sqliteDatareader.GetValue<string>("rawSensorId"),
                    Pmc1MinValueY = sqliteDatareader.GetValue<float>("pmc1MinValueY"),
                    Pmc1MaxValueY = sqliteDatareader.GetValue<float>("pmc1MaxValueY"),
                    Pmc6MinValueY = sqliteDatareader.GetValue<float>("pmc6MinValueY"),
                    Pmc6MaxValueY = sqliteDatareader.GetValue<float>("pmc6MaxValueY"),
                    CondMinValueY = sqliteDatareader.GetValue<float>("condMinValueY"),
                    CondMaxValueY = sqliteDatareader.GetValue<float>("condMaxValueY"),
                    FScanMinValueY = sqliteDatareader.GetValue<float>("fScanMinValueY"),
                    FScanMaxValueY = sqliteDatareader.GetValue<float>("fScanMaxValueY"),
                    IsAutoScaleEnabled = sqliteDatareader.GetValue<bool>("isAutoScaleEnabled")
                };
            }
            sqliteCmd.Dispose();
            return weldetixChartConfiguration;
        }

        /// <summary>
        /// Stores the chart settings for configuration.RawSensorId; with INSERT OR REPLACE a clash
        /// on a unique constraint overwrites the earlier settings, and the method returns true
        /// whenever the statement completes.
        /// </summary>
        public async Task<bool> SaveWeldetixChartConfiguration(WeldetixChartConfiguration configuration)
        {
            using (var sqliteCmd = DatabaseConnection.SqliteConnection.CreateCommand())
            {
                sqliteCmd.CommandText = "INSERT OR REPLACE INTO weldetixChartConfiguration (rawSensorId, pmc1MinValueY, pmc1MaxValueY, pmc6MinValueY, pmc6MaxValueY, condMinValueY, condMaxValueY, fScanMinValueY, fScanMaxValueY, isAutoScaleEnabled) VALUES (@rawSensorId, @pmc1MinValueY, @pmc1MaxValueY, @pmc6MinValueY, @pmc6MaxValueY, @condMinValueY, @condMaxValueY, @fScanMinValueY, @fScanMaxValueY, @isAutoScaleEnabled)";

                sqliteCmd.Parameters.Add(new SQLiteParameter("@rawSensorId", configuration.RawSensorId));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1MinValueY", configuration.Pmc1MinValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc1MaxValueY", configuration.Pmc1MaxValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6MinValueY", configuration.Pmc6MinValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pmc6MaxValueY", configuration.Pmc6MaxValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@condMinValueY", configuration.CondMinValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@condMaxValueY", configuration.CondMaxValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fScanMinValueY", configuration.FScanMinValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@fScanMaxValueY", configuration.FScanMaxValueY));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@isAutoScaleEnabled", configuration.IsAutoScaleEnabled));

                await sqliteCmd.ExecuteNonQueryAsync();
                sqliteCmd.Dispose();

                return true;
            }
        }

        /// <summary>
        /// Turns the events list into JSON text, or null for a null list. An empty list becomes
        /// "[]", and both "[]" and NULL read back as an empty ArrayList, so the two cases look the
        /// same after a round trip.
        /// </summary>
        private string GetSerializedEvents(ArrayList events)
        {
            if (events != null)
                return JsonConvert.SerializeObject(events);
            else
                return null;
        }
    }
}
