/*
 * Stores and reads experiment measurement rows and their events in SQLite, all through the shared
 * Connection.SqliteConnection. Saving inserts one data row with a command the caller has prepared.
 * It then uses the connection's last insert row id to attach the three sensor series and the
 * matching events. Flagging works in two steps: UpdateExperimentDataAxisMinAndMax and UpdateEvents
 * set ExperimentIntervals = 1, and LoadExperimentDataAsync later keeps only rows where one of the
 * joined parts carries that flag. The flags are only ever set to 1 here, so they persist across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using ArcAir.BusinessLogic.Experiment;
using ArcAir.Common;
using ArcAir.Models;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        /// <summary>
        /// Binds the sensor 3 values as parameters on a command whose insert text the caller has
        /// already set, then runs it once. The caller owns the command, and nothing here disposes
        /// it.
        /// </summary>
        public async Task SaveExperimentDataAsync(SQLiteCommand command, ExperimentData experimentData)
        {
            command.Parameters.Add(new SQLiteParameter("@Pmc1ValueSensor3", experimentData.Pmc1ValueSensor3));
            command.Parameters.Add(new SQLiteParameter("@Pmc1UnitSensor3", experimentData.Pmc1UnitSensor3));
            command.Parameters.Add(new SQLiteParameter("@SensorStatusSensor3", experimentData.SensorStatusSensor3));
            command.Parameters.Add(new SQLiteParameter("@TemperatureSensor3", experimentData.TemperatureSensor3));
            command.Parameters.Add(new SQLiteParameter("@TemperatureUnitSensor3", experimentData.TemperatureUnitSensor3));
            command.Parameters.Add(new SQLiteParameter("@NoteSensor3", experimentData.NoteSensor3));
            command.Parameters.Add(new SQLiteParameter("@CondValueSensor3", experimentData.CondValueSensor3));
            command.Parameters.Add(new SQLiteParameter("@CondUnitSensor3", experimentData.CondUnitSensor3));
            command.Parameters.Add(new SQLiteParameter("@GuidSensor3", experimentData.GuidSensor3));
            await command.ExecuteNonQueryAsync();

            // LastInsertRowId belongs to the shared connection, so it must be read right after the
            // insert and before any other insert runs on that connection. Otherwise the series and
            // events would attach to the wrong row. The long value is cast to int.
            int experimentDataId = (int)Connection.SqliteConnection.LastInsertRowId;
            string experimentId = experimentData.ExperimentId.ToString();
            // All three series go through the same SaveWeldetixData routine, each with the new row
            // id and the experiment id as text.
            await SaveWeldetixData(experimentData.WeldetixDataSensor3, experimentDataId, experimentId);
            await SaveWeldetixData(experimentData.DencyteeDataSensor3, experimentDataId, experimentId);
            await SaveWeldetixData(experimentData.GlucoseDataSensor3, experimentDataId, experimentId);

            // A null Events list is skipped. Otherwise only events whose Guid equals GuidSensor3
            // are saved, and each event time is formatted by DataTimeExtension.ToCultureString.
            if (experimentData.Events != null)
            {
                foreach (Event @event in experimentData.Events)
                {
                    if(@event.Guid == experimentData.GuidSensor3)
                    {
                        await SaveEvents(experimentDataId, experimentData.ExperimentId.ToString(),
                            DataTimeExtension.ToCultureString(@event.EventTime), @event.EventName, @event.EventValue);
                    }                        
                }
            }
        }

        /// <summary>
        /// Returns the events whose Guid equals the given value, oldest first, or an empty list
        /// when none match. The inner join drops any event whose ExperimentData_Timestamp matches
        /// no data row. An event that matches several data rows with the same timestamp string
        /// comes back once per match.
        /// </summary>
        public async Task<List<Event>> LoadExperimentEventAsync(string guid)
        {
            List<Event> events = new List<Event>();
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText =
                    $"SELECT Events_.* " +
                    $"FROM Events_ " +
                        $"INNER JOIN ExperimentData_ " +
                        $"ON Events_.ExperimentData_Timestamp = ExperimentData_.TimestampsString " +
                    $"WHERE Events_.Guid = @ExperimentId " +
                    $"ORDER BY EventTime ASC; ";
                // The parameter is named @ExperimentId but carries the event Guid passed in.
                command.Parameters.Add(new SQLiteParameter("@ExperimentId", guid));

                // ExecuteReader runs synchronously; only the row reads are awaited.
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        Event @event = new Event()
                        {
                            EventTime = reader.GetValue<DateTime>("EventTime"),
                            EventName = reader.GetStringOrNull("EventName"),
                            EventValue = reader.GetValue<double>("EventValue"),
                            MeasuringPoint = reader.GetStringOrNull("MeasuringPoint"),
                            Guid = reader.GetStringOrNull("Guid"),
                            ExperimentDataTimestamp = reader.GetStringOrNull("ExperimentData_Timestamp"),
                        };
                        events.Add(@event);
                    }
                    return events;
                }
            }
        }

        /// <summary>
        /// Sets IsDisplayed on every data row whose Guid_Sensor3 equals guid. An unknown guid
        /// matches no rows, so nothing changes.
        /// </summary>
        public async Task UpdateExperimentDataDisplayedAsync(string guid, bool isDisplayed)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = "UPDATE ExperimentData_ SET IsDisplayed = @isDisplayed WHERE " +
                    "Guid_Sensor3 = @ExperimentId;";
                command.Parameters.Add(new SQLiteParameter("@ExperimentId", guid));
                command.Parameters.Add(new SQLiteParameter("@isDisplayed", isDisplayed));

                await command.ExecuteNonQueryAsync();
            }
        }

        public async Task<List<ExperimentData>> LoadExperimentDataAsync(LoadExperimentDataParameter parameters)
        {
            List<ExperimentData> experimentData = new List<ExperimentData>();
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // Checking for any rows first lets an experiment without data return an empty list
                // without running the large joined query.
                bool containsAnyData = await DoesExperimentDataContainAny(command, parameters.ExperimentId);

                if (!containsAnyData)
                {
                    return experimentData;
                }

                // Equals (IntervalStart - 1) * IntervalStep. For example, start 3 with step 10
                // gives 20, and start 1 gives 0.
                int recordToSkipIndex = ((parameters.IntervalStart) * parameters.IntervalStep) - parameters.IntervalStep;

                // From the inside out, the query first takes the newest MaxNumberOfDataPoints
                // sensor 3 rows of the experiment by TimestampsString and left-joins their events.
                // It then joins the sensor 1 and sensor 2 rows with the same timestamp string,
                // plus events on TimestampsInt. It keeps rows where any of these parts has
                // ExperimentIntervals = 1, newest first, and attaches CYCLE_CONTROL events. Last,
                // it drops rows with no sensor 3 PMC1, temperature or conductivity value unless an
                // event time is present. Left joins keep a sensor 3 row even when the other parts
                // are missing.
                const string INJECTION_QUERY_TEMPLATE =
                    "SELECT * FROM (" +
                        "SELECT * FROM (" +
                            "SELECT * FROM (" +
                                "SELECT * FROM (" +
                                    "SELECT * FROM (" +
                                        "SELECT * FROM (" +
                                            "SELECT * FROM (" +
                                                "SELECT * FROM (" +
                                                    "SELECT * FROM (" +
                                                        "SELECT * FROM ExperimentData_ " +
                                                        "WHERE Guid_Sensor3 = @ExperimentId " +
                                                        "ORDER BY TimestampsString DESC LIMIT @MaxNumberOfDataPoints) AS Sensor3 " +
                                                        "LEFT JOIN Events_ ON Sensor3.TimestampsString = Events_.ExperimentData_Timestamp) AS Event3 " +
                                                    "LEFT JOIN (SELECT * FROM ExperimentData_ WHERE Guid_Sensor1 = @ExperimentId) AS Sensor1 " +
                                                    "ON Sensor3.TimestampsString = Sensor1.TimestampsString) AS Event1 " +
                                                "LEFT JOIN ( " +
                                                    "SELECT * FROM Events_) AS Event1Inj " +
                                                    "ON Event1.TimestampsInt == Event1Inj.ExperimentData_Timestamp) AS Events1 " +
                                            "LEFT JOIN (SELECT * FROM ExperimentData_ WHERE Guid_Sensor2 = @ExperimentId) AS Sensor2 " +
                                            "ON Event1.TimestampsString = Sensor2.TimestampsString) AS Event2 " +
                                        "LEFT JOIN (SELECT * FROM Events_) AS Event2Inj " +
                                        "ON Event2.TimestampsInt == Event2Inj.ExperimentData_Timestamp) AS Event2 " +
                                    "LEFT JOIN (SELECT * FROM Events_) Event3 " +
                                    "ON Event1.TimestampsInt = Event3.ExperimentData_Timestamp) AS Events23 " +
                                "WHERE Sensor3.ExperimentIntervals = 1 OR Events1.ExperimentIntervals = 1 OR Events2.ExperimentIntervals = 1 OR Events3.ExperimentIntervals = 1 " +
                                "ORDER BY Event3.TimestampsString DESC) Events123 " +
                            "LEFT JOIN (SELECT * FROM Events_ WHERE EventName = 'CYCLE_CONTROL') CycleControl " +
                            "ON CycleControl.ExperimentData_Timestamp = Events123.TimestampsString) Events " +
                        "WHERE NOT(Pmc1ValueSensor3 IS NULL AND TemperatureSensor3 IS NULL AND CondValueSensor3 IS NULL) OR EventTime IS NOT NULL " +
                        "{0}) AS Experiment;"; // 0 adds the time interval

                // The template goes through string.Format, so any literal brace added to it must
                // be doubled. Only {0} is replaced, with the interval clause from
                // GetExperimentInterval.
                command.CommandText = string.Format(INJECTION_QUERY_TEMPLATE, GetExperimentInterval()); 
                command.Parameters.Add(new SQLiteParameter("@ExperimentId", parameters.ExperimentId));
                command.Parameters.Add(new SQLiteParameter("@MaxNumberOfDataPoints", parameters.MaxNumberOfDataPoints));
                command.Parameters.Add(new SQLiteParameter("@RecordToSkipFrom", recordToSkipIndex));

                // Each result row is mapped by ReadExperimentData and added in query order.
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        experimentData.Add(ReadExperimentData(reader));
                    }
                }

                return experimentData;
            }
        }

        /// <summary>
        /// For each configuration, flags the experiment's data rows whose value in the chosen
        /// column lies inside the axis range, bounds included. For example, with MinValueY 2 and
        /// MaxValueY 5, a value of 5 is flagged and 5.1 is not. LoadExperimentDataAsync filters on
        /// these flags. Each configuration runs its own command, in array order.
        /// </summary>
        public async Task UpdateExperimentDataAxisMinAndMax(YAxisConfiguration[] yAxisConfigurations)
        {
            for (int i = 0; i < yAxisConfigurations.Length; i++)
            {
                YAxisConfiguration yAxisConfiguration = yAxisConfigurations[i];

                using (var command = Connection.SqliteConnection.CreateCommand())
                {
                    string query = string.Empty;
                    // PMC1 filters on Pmc1ValueSensor3, PMC6 on WeldetixDataSensor3 and COND on
                    // CondValueSensor3. Any other axis type leaves the query empty.
                    switch (yAxisConfiguration.AxisType)
                    {
                        case AxisType.PMC1:
                            query = "UPDATE ExperimentData_ " +
                                "SET ExperimentIntervals = 1 " +
                                "WHERE Pmc1ValueSensor3 >= @LowestValue AND Pmc1ValueSensor3 <= @HighestValue " +
                                "AND Guid_Sensor3 = @ExperimentId;";
                            break;
                        case AxisType.PMC6:
                            query = "UPDATE ExperimentData_ " +
                                "SET ExperimentIntervals = 1 " +
                                "WHERE WeldetixDataSensor3 >= @LowestValue AND WeldetixDataSensor3 <= @HighestValue " +
                                "AND Guid_Sensor3 = @ExperimentId;";
                            break;
                        case AxisType.COND:
                            query = "UPDATE ExperimentData_ " +
                                "SET ExperimentIntervals = 1 " +
                                "WHERE CondValueSensor3 >= @LowestValue AND CondValueSensor3 <= @HighestValue " +
                                "AND Guid_Sensor3 = @ExperimentId;";
                            break;
                    }

                    command.CommandText = query;
                    command.Parameters.Add(new SQLiteParameter("@ExperimentId", yAxisConfiguration.ExperimentId.ToString()));
                    command.Parameters.Add(new SQLiteParameter("@Guid", yAxisConfiguration.Guid));
                    // MinValueY and MaxValueY are nullable, and .Value throws
                    // InvalidOperationException when either is null, before the command runs.
                    command.Parameters.Add(new SQLiteParameter("@LowestValue", yAxisConfiguration.MinValueY.Value));
                    command.Parameters.Add(new SQLiteParameter("@HighestValue", yAxisConfiguration.MaxValueY.Value));

                    await command.ExecuteNonQueryAsync();
                }
            }
            
        }

        /// <summary>
        /// Prepares one update that flags this experiment's events at the data row's
        /// TimestampOriginal. The same command instance is then handed to UpdateSensorEvents for
        /// each sensor from 1 to 6 whose measuring point is non-empty, in that order. When no
        /// measuring point is set, the command is never passed on.
        /// </summary>
        public async Task UpdateEvents(ExperimentData experimentData, string updateConditions)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = $"UPDATE Events_ SET ExperimentIntervals = 1 WHERE ExperimentId = @ExperimentId " +
                    $"AND ExperimentData_Timestamp = @ExperimentData_Timestamp ";
                command.Parameters.Add(new SQLiteParameter("@ExperimentId", experimentData.ExperimentId.ToString()));
                command.Parameters.Add(new SQLiteParameter("@ExperimentData_Timestamp", experimentData.TimestampOriginal));
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor1))
                {
                    await UpdateSensorEvents(experimentData, command, 1);
                }
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor2))
                {
                    await UpdateSensorEvents(experimentData, command, 2);
                }
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor3))
                {
                    await UpdateSensorEvents(experimentData, command, 3);
                }
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor4))
                {
                    await UpdateSensorEvents(experimentData, command, 4);
                }
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor5))
                {
                    await UpdateSensorEvents(experimentData, command, 5);
                }
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor6))
                {
                    await UpdateSensorEvents(experimentData, command, 6);
                }
            }
        }
    }
}
