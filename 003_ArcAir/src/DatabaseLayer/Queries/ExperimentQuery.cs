using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Arc.Communication.Common.Data;
using CefSharp;
using ArcAir.BusinessLogic.Experiment;
using ArcAir.Common;
using ArcAir.FileLayer.Excel;
using ArcAir.Models;
using ArcAir.Models.Experiments;
using Event = ArcAir.Models.Event;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        /// <summary>
        /// Connection.
        /// </summary>
        private DatabaseConnection connection;

        /// <summary>
        /// ExperimentExcelFunctions.
        /// </summary>
        private IExperimentExcelFunctions m_experimentExcelFunctions;

        #region Constructor 

        /// <summary>
        /// Create an instance of the experiment query.
        /// </summary>
        /// <param name="connection"></param>
        public ExperimentQuery(DatabaseConnection connection)
        {
            // The query and the Excel helper created below share this one connection object.
            Connection = connection;
            m_experimentExcelFunctions = new ExperimentExcelFunctions(connection);
        }

        #endregion

        #region Public Properties 

        /// <summary>
        /// Connection variable.
        /// </summary>
        public DatabaseConnection Connection
        {
            get => connection;
            set => connection = value;
        }

        #endregion

        #region Public Methods 

        /// <summary>
        /// Save the experiment.
        /// </summary>
        public async Task<bool> SaveExperiment(Experiment experiment)
        {
            // Without a name or at least one sensor, nothing is created or inserted and the method
            // reports false.
            if (string.IsNullOrEmpty(experiment.Name) || experiment.Sensors == null ||
                !experiment.Sensors.Any())
                return false;

            // Builds one table-creation statement for each sensor number from 1 to 6, plus one for
            // the event table. All of them run before the experiment row is inserted.
            var createTable = new[] { 1, 2, 3, 4, 5, 6 }.Select(this.CreateSensorExperimentDataTable).ToList();
            createTable.Add(this.CreateExperimentDataEventsTable());

            // The insert and last_insert_rowid run in one command text. ExecuteScalar returns the
            // first column of the final SELECT, which is the row id of the row just inserted on
            // this connection.
            const string insert = "INSERT INTO Experiment" +
                                  "(Name, CreatedAt, FinishedAt, IsActive) " +
                                  "VALUES (@Name, @CreatedAt, @FinishedAt, @IsActive);" +
                                  "SELECT last_insert_rowid()";
            var insertExperiment = new SQLiteCommand(insert, Connection.connection);
            insertExperiment.Parameters.Add("@Name", System.Data.DbType.String).Value = experiment.Name;
            // CreatedAt and FinishedAt both take experiment.Date, so a new experiment starts with
            // equal start and finish values.
            insertExperiment.Parameters.Add("@CreatedAt", System.Data.DbType.String).Value = experiment.StartDate.ToCultureString();
            insertExperiment.Parameters.Add("@FinishedAt", System.Data.DbType.String).Value = experiment.StartDate.ToCultureString();
            insertExperiment.Parameters.Add("@IsActive", System.Data.DbType.Boolean).Value = experiment.Active;

            // Each creation statement runs as its own command on the same connection, one after
            // another, before the insert below.
            foreach (var query in createTable)
                await new SQLiteCommand(query, connection.connection).ExecuteNonQueryAsync();

            // The new row id is written back into the passed experiment, so callers can use
            // experiment.Id right after this returns.
            // The current model keys the experiment by a Guid: the row gets it, with the model's other
            // fields, and one SensorPosition row per sensor of the order.
            var rowId = Convert.ToInt32(await insertExperiment.ExecuteScalarAsync());
            if (experiment.Id == Guid.Empty)
                experiment.Id = Guid.NewGuid();
            await StoreExperimentFields(experiment, rowId);
            // True only when the insert produced a positive row id.
            return rowId > 0;
        }

        /// <summary>
        /// Save the experiment status.
        /// </summary>
        /// <param name="experimentId"></param>
        /// <param name="isActive"></param>
        public async Task SaveExperimentStatus(string experimentId, bool isActive)
        {
            // Does nothing when there is no open connection object or no id.
            if (Connection.connection == null || string.IsNullOrEmpty(experimentId))
                return;

            const string updateStatusQuery = "UPDATE Experiment SET IsActive = @IsActive WHERE Id = @Id";

            var updateStatusCommand = new SQLiteCommand(updateStatusQuery, Connection.connection);
            // The id is bound as text. The @Id parameter is matched by name, so the order in which
            // parameters are added does not matter.
            updateStatusCommand.Parameters.Add("@Id", System.Data.DbType.String).Value = experimentId;
            updateStatusCommand.Parameters.Add("@IsActive", System.Data.DbType.Boolean).Value = isActive;

            await updateStatusCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Delete the experiment.
        /// </summary>
        public async Task DeleteExperiment(string experimentId)
        {
            // Does nothing when there is no open connection object or no id.
            if (Connection.connection == null || string.IsNullOrEmpty(experimentId))
                return;

            const string deleteExperimentSensorsQuery = "DELETE FROM Experiment WHERE Id = @Id";
            // Sensor and event rows are removed first; the Experiment row goes only after that
            // call completes.
            await DeleteExperimentData(experimentId);

            var deleteSensorsOfExperimentCommand = new SQLiteCommand(deleteExperimentSensorsQuery, Connection.connection);
            deleteSensorsOfExperimentCommand.Parameters.Add("@Id", System.Data.DbType.String).Value = experimentId;

            await deleteSensorsOfExperimentCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Delete the experiment data.
        /// </summary>
        public async Task DeleteExperimentData(string experimentId)
        {
            // Does nothing when there is no open connection object or no id.
            if (Connection.connection == null || string.IsNullOrEmpty(experimentId))
                return;

            // One command text with seven statements. The single @Id binding applies to every
            // statement, so all six sensor tables and the Event table are cleared for the same
            // experiment.
            const string deleteExperimentSensorsQuery = @"DELETE FROM Sensor1 WHERE ExperimentId = @Id;
                                                          DELETE FROM Sensor2 WHERE ExperimentId = @Id;
                                                          DELETE FROM Sensor3 WHERE ExperimentId = @Id;
                                                          DELETE FROM Sensor4 WHERE ExperimentId = @Id;
                                                          DELETE FROM Sensor5 WHERE ExperimentId = @Id;
                                                          DELETE FROM Sensor6 WHERE ExperimentId = @Id;
                                                          DELETE FROM Event WHERE ExperimentId = @Id";
            var deleteSensorsOfExperimentCommand = new SQLiteCommand(deleteExperimentSensorsQuery, Connection.connection);
            deleteSensorsOfExperimentCommand.Parameters.Add("@Id", System.Data.DbType.String).Value = experimentId;
            await deleteSensorsOfExperimentCommand.ExecuteNonQueryAsync();
        }
        
        /// <summary>
        /// Load all experiments available.
        /// </summary>
        public async Task<List<Experiment>> LoadExperiments()
        {
            // Newest experiments come first because Id increases with each insert.
            const string select = "SELECT Id, Name, CreatedAt, FinishedAt, IsActive FROM Experiment ORDER BY Id DESC";

            var command = new SQLiteCommand(select, Connection.connection);
            var experiments = new List<Experiment>();

            // Any failure while reading is swallowed. The caller gets the experiments read up to
            // that point, or an empty list.
            try
            {
                using (command)
                {
                    var reader = await command.ExecuteReaderAsync();

                    while (await reader.ReadAsync())
                    {
                        // CreatedAt is exposed as Date. FinishedAt is selected but not read here.
                        var experiment = new Experiment
                        {
                            // Reading the data.
                            StartDate = DateTime.Parse(reader["CreatedAt"].ToString(), System.Globalization.CultureInfo.InvariantCulture),
                            Id = Guid.Parse(reader[nameof(Experiment.Id)].ToString()),
                            Active = Convert.ToBoolean(reader["IsActive"])
                        };

                        var name = reader[nameof(Experiment.Name)];
                        // A NULL column comes back as DBNull, whose ToString is empty, so Name
                        // ends up as a string in either case.
                        experiment.Name = name == null ? string.Empty : name.ToString();
                        experiments.Add(experiment);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return experiments;
        }

        /// <summary>
        /// Load data of sensor by experiment.
        /// </summary>
        /// <param name="experimentId"></param>
        public async Task<List<Sensor>> LoadSensorsBy(Guid experimentId)
        {
            // The experiment id is bound as its string form, to match ExperimentId values stored
            // as text.
            const string selectSensors = @"SELECT Id, Name FROM Sensor WHERE ExperimentId = @ExperimentId";
            var selectSensorsCommand = new SQLiteCommand(selectSensors, Connection.connection);
            selectSensorsCommand.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId.ToString();

            var allSensors = await ReadSensor(selectSensorsCommand);
            // Sensor positions are loaded with one extra query per sensor, in list order.
            for (var i = 0; i < allSensors.Count; i++)
            {
                var sensor = allSensors[i];
                var sensorPosition = await ReadSensorPosition(Guid.Parse(sensor.Guid));
                // Replaces the positions on the sensor object in the list that is returned.
#if OLD_MODEL // the current Sensor model holds no positions
                allSensors[i].SensorPosition = sensorPosition;
#endif
            }

            return allSensors;
        }

        /// <summary>
        /// Load data of positions.
        /// </summary>
        /// <param name="experimentId"></param>
        private async Task<List<SensorPosition>> ReadSensorPosition(Guid experimentId)
        {
            // Index is bracketed because it is an SQL keyword.
            const string selectSensorPosition = @"SELECT Id, ExperimentId, [Index] FROM SensorPosition WHERE ExperimentId = @ExperimentId";

            var experimentPositionCommand = new SQLiteCommand(selectSensorPosition, Connection.connection);
            experimentPositionCommand.Parameters.Add("@ExperimentId", System.Data.DbType.Guid).Value = experimentId;
            return await ReadSensorPosition(experimentPositionCommand);
        }

        /// <summary>
        /// Save the Experiment Data.
        /// </summary>
        /// <param name="experimentData"></param>
        public async Task SaveExperimentData(ExperimentData experimentData)
        {
            if (string.IsNullOrEmpty(experimentData.ExperimentId.ToString()))
                return;

            // All six statements share the same parameter names. Only the table and column
            // suffixes differ, so one binding routine can serve every sensor table.
            var cmd = "INSERT INTO Sensor1" +
                                   "(Timestamp, ExperimentId, MeasuringPointSensor1, GuidSensor1, Pmc1NameSensor1, Pmc1ValueSensor1, Pmc1UnitSensor1, SensorStatusSensor1, " +
                                   "TemperatureSensor1, TemperatureUnitSensor1, NoteSensor1, CondValueSensor1, CondUnitSensor1, CondCommentSensor1) " +
                                   "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                                          "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var cmd2 = "INSERT INTO Sensor2" +
                       "(Timestamp, ExperimentId, MeasuringPointSensor2, GuidSensor2, Pmc1NameSensor2, Pmc1ValueSensor2, Pmc1UnitSensor2, SensorStatusSensor2, " +
                       "TemperatureSensor2, TemperatureUnitSensor2, NoteSensor2, CondValueSensor2, CondUnitSensor2, CondCommentSensor2) " +
                       "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                       "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var cmd3 = "INSERT INTO Sensor3" +
                       "(Timestamp, ExperimentId, MeasuringPointSensor3, GuidSensor3, Pmc1NameSensor3, Pmc1ValueSensor3, Pmc1UnitSensor3, SensorStatusSensor3, " +
                       "TemperatureSensor3, TemperatureUnitSensor3, NoteSensor3, CondValueSensor3, CondUnitSensor3, CondCommentSensor3) " +
                       "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                       "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var cmd4 = "INSERT INTO Sensor4" +
                       "(Timestamp, ExperimentId, MeasuringPointSensor4, GuidSensor4, Pmc1NameSensor4, Pmc1ValueSensor4, Pmc1UnitSensor4, SensorStatusSensor4, " +
                       "TemperatureSensor4, TemperatureUnitSensor4, NoteSensor4, CondValueSensor4, CondUnitSensor4, CondCommentSensor4) " +
                       "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                       "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var cmd5 = "INSERT INTO Sensor5" +
                       "(Timestamp, ExperimentId, MeasuringPointSensor5, GuidSensor5, Pmc1NameSensor5, Pmc1ValueSensor5, Pmc1UnitSensor5, SensorStatusSensor5, " +
                       "TemperatureSensor5, TemperatureUnitSensor5, NoteSensor5, CondValueSensor5, CondUnitSensor5, CondCommentSensor5) " +
                       "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                       "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var cmd6 = "INSERT INTO Sensor6" +
                       "(Timestamp, ExperimentId, MeasuringPointSensor6, GuidSensor6, Pmc1NameSensor6, Pmc1ValueSensor6, Pmc1UnitSensor6, SensorStatusSensor6, " +
                       "TemperatureSensor6, TemperatureUnitSensor6, NoteSensor6, CondValueSensor6, CondUnitSensor6, CondCommentSensor6) " +
                       "VALUES(@Timestamp, @ExperimentId, @MeasuringPoint, @Guid, @Pmc1Name, @Pmc1Value, @Pmc1Unit, @SensorStatus, " +
                       "@Temperature, @TemperatureUnit, @Note, @CondValue, @CondUnit, @CondComment)";

            var command1 = new SQLiteCommand(cmd, connection.connection);
            var command2 = new SQLiteCommand(cmd2, connection.connection);
            var command3 = new SQLiteCommand(cmd3, connection.connection);
            var command4 = new SQLiteCommand(cmd4, connection.connection);
            var command5 = new SQLiteCommand(cmd5, connection.connection);
            var command6 = new SQLiteCommand(cmd6, connection.connection);

            // The same ExperimentData record is passed with each of the six per-sensor insert
            // commands, in order Sensor1 to Sensor6. Each one is awaited before the next starts.
            await SaveEventsAndSensorData(experimentData, command1, 1);
            await SaveEventsAndSensorData(experimentData, command2, 2);
            await SaveEventsAndSensorData(experimentData, command3, 3);
            await SaveEventsAndSensorData(experimentData, command4, 4);
            await SaveEventsAndSensorData(experimentData, command5, 5);
            await SaveEventsAndSensorData(experimentData, command6, 6);

            var eventCommand = "INSERT INTO EventRecord" +
                               "(Datetime, ExperimentId, SensorPositionId_1, SensorPositionId_2, SensorPositionId_3, SensorPositionId_4, SensorPositionId_5, SensorPositionId_6) " +
                               "VALUES(@Datetime, @ExperimentId, @SensorPositionId_1, @SensorPositionId_2, @SensorPositionId_3, @SensorPositionId_4, @SensorPositionId_5, @SensorPositionId_6)";

            var command7 = new SQLiteCommand(eventCommand, connection.connection);
#if OLD_MODEL // ExperimentData.Datetime and SensorPositionId_N are not on the current model; its events are saved per sensor above
            // The EventRecord row is written only when the record carries a Datetime. The sensor
            // inserts above run regardless.
            if (experimentData.Datetime != null)
            {
                command7.Parameters.Add("@Datetime", System.Data.DbType.String).Value = experimentData.Datetime.ToString();
                command7.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentData.ExperimentId;
                // Each SensorPositionId_N goes into the matching column for sensor N, from 1 to 6.
                command7.Parameters.Add("@SensorPositionId_1", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_1;
                command7.Parameters.Add("@SensorPositionId_2", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_2;
                command7.Parameters.Add("@SensorPositionId_3", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_3;
                command7.Parameters.Add("@SensorPositionId_4", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_4;
                command7.Parameters.Add("@SensorPositionId_5", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_5;
                command7.Parameters.Add("@SensorPositionId_6", System.Data.DbType.Int32).Value = experimentData.SensorPositionId_6;

                await command7.ExecuteNonQueryAsync();
            }
#endif
        }

        /// <summary>
        /// Gets the data in saved experiment.
        /// </summary>
        /// <param name="experimentId">Experiment ID.</param>
        /// <returns>The loaded experiment.</returns>
        private async Task<Experiment> LoadSavedExperiment(string experimentId)
        {
            // LoadExperimentDatas returns the SQL text used for the command below.
            var cmd = GenerateExperimentDataQuery();
            var experiment = new Experiment
            {
                Id = Guid.Parse(experimentId),
                Sensors = await LoadSensorsBy(Guid.Parse(experimentId))
            };

            var command = new SQLiteCommand(cmd, connection.connection);
            command.Parameters.Add("@ExperimentId", System.Data.DbType.Guid).Value = experimentId;

            // Start extras are listed in ascending Guid order.
            var experimentStartExtraQuery = @"SELECT 
                Guid
                ,ExperimentId
            FROM ExperimentStartExtra 
            WHERE ExperimentId = @ExperimentId
            ORDER BY Guid ASC";
            var experimentStartExtra = new SQLiteCommand(experimentStartExtraQuery, connection.connection);
            experimentStartExtra.Parameters.Add("@ExperimentId", System.Data.DbType.Guid).Value = experimentId;

            var errorMessage = "Error while loading a saved experiment:";
            // A failure while loading the extras is only logged. The experiment is still returned,
            // without the extras list being set.
            try
            {
                var readerStartExtra = await experimentStartExtra.ExecuteReaderAsync();
                var extras = new List<ExperimentStartExtraData>();
                while (await readerStartExtra.ReadAsync())
                {
                    extras.Add(new ExperimentStartExtraData
                    {
                        Guid = readerStartExtra["Guid"].ToString(),
                        ExperimentId = readerStartExtra["ExperimentId"].ToString()
                    });
                }
#if OLD_MODEL // the current Experiment model holds no start extras
                experiment.ExperimentStartExtras = extras;
#endif
                Debug.WriteLine($"{extras.Count} extras loaded");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"{errorMessage}{ex}");
            }

            // Convert.ToInt32 turns a missing setting (null) into 0, so an absent DataIntervals or
            // IntervalStep reaches GetNumberOfDataIntervals as 0.
            var dataIntervals = Convert.ToInt32(ConfigurationManager.AppSettings["DataIntervals"]);
            var intervalStep = Convert.ToInt32(ConfigurationManager.AppSettings["IntervalStep"]);
            // The interval count is computed in SQL from the ExperimentData rows of this
            // experiment, using the two configured values.
#if OLD_MODEL // AmountOfDataIntervals, ExperimentData and EndDate are not on the current Experiment model
            experiment.AmountOfDataIntervals = await GetNumberOfDataIntervals(experimentId, dataIntervals, intervalStep);

            // Start and end dates are derived from experiment.ExperimentData by the first-time and
            // last-time helpers, then stored as strings.
            experiment.StartDate = GetFirstTime(experiment.ExperimentData).ToString();
            experiment.EndDate = GetLastTime(experiment.ExperimentData).ToString();
#endif

            return experiment;
        }
        public async Task<List<ExperimentStartExtraData>> GetExperimentStartExtra(string experimentId, string guid)
        {
            // The LEFT JOINs keep an extra that has no matching interaction area or action name.
            // Name and ActionName then come back as NULL.
            var getExperimentStartExtra = @"SELECT 
                                                a.Guid,
                                                a.ExperimentId,
                                                a.ExtraId,
                                                b.IntractionAreaId,
                                                b.Name,
                                                c.ActionName,
                                                a.ActionNameId,
                                                a.ActionValue,
                                                a.SensorId,
                                                a.Timestamp,
                                                a.Value
                                                FROM ExperimentStartExtra as a
                                                LEFT JOIN InteractionArea as b on a.InteractionAreaId = b.IntractionAreaId
                                                LEFT JOIN ActionName as c on a.ActionNameId = c.Id
                                                WHERE a.ExperimentId = @ExperimentId AND
	                                                a.Guid = @Guid";

            var cmdExperimentStartExtra = new SQLiteCommand(getExperimentStartExtra, connection.connection);
            cmdExperimentStartExtra.Parameters.Add("ExperimentId", System.Data.DbType.String).Value = experimentId;
            cmdExperimentStartExtra.Parameters.Add("Guid", System.Data.DbType.String).Value = guid;

            var reader = (SQLiteDataReader)await cmdExperimentStartExtra.ExecuteReaderAsync();
            // Row reading is delegated to ReadExtraData. The reader is passed
            // through as a SQLiteDataReader.
            return await ReadExtraData(reader);
        }

        public async Task UpdateIsVCDSUWaveFlag(WeldetixSuWaveModel data)
        {
            const string updateQuery = @"UPDATE ExperimentData SET
                        [Timestamp] = @Timestamp
                        ,Timestamp_Original = @TimestampOriginal
                        ,ExperimentId = @ExperimentId
                        ,MeasuringPointSensor1 = @MeasuringPointSensor1
                        ,GuidSensor1 = @GuidSensor1
                        ,Pmc1NameSensor1 = @Pmc1NameSensor1
                        ,Pmc1ValueSensor1 = @Pmc1ValueSensor1
                        ,Pmc1UnitSensor1 = @Pmc1UnitSensor1
                        ,SensorStatusSensor1 = @SensorStatusSensor1
                        ,TemperatureSensor1 = ISNULL(@TemperatureSensor1, 0)
                        ,TemperatureUnitSensor1 = @TemperatureUnitSensor1
                        ,NoteSensor1 = @NoteSensor1
                        ,CondValueSensor1 = @CondValueSensor1
                        ,CondUnitSensor1 = @CondUnitSensor1
                        ,CondCommentSensor1 = @CondCommentSensor1
                        ,MeasuringPointSensor2 = @MeasuringPointSensor2
                        ,GuidSensor2 = @GuidSensor2
                        ,Pmc1NameSensor2 = @Pmc1NameSensor2
                        ,Pmc1ValueSensor2 = @Pmc1ValueSensor2
                        ,Pmc1UnitSensor2 = @Pmc1UnitSensor2
                        ,SensorStatusSensor2 = @SensorStatusSensor2
                        ,TemperatureSensor2 = ISNULL(@TemperatureSensor2, 0)
                        ,TemperatureUnitSensor2 = @TemperatureUnitSensor2
                        ,NoteSensor2 = @NoteSensor2
                        ,CondValueSensor2 = @CondValueSensor2
                        ,CondUnitSensor2 = @CondUnitSensor2
                        ,CondCommentSensor2 = @CondCommentSensor2
                        ,MeasuringPointSensor3 = @MeasuringPointSensor3
                        ,GuidSensor3 = @GuidSensor3
                        ,Pmc1NameSensor3 = @Pmc1NameSensor3
                        ,Pmc1ValueSensor3 = @Pmc1ValueSensor3
                        ,Pmc1UnitSensor3 = @Pmc1UnitSensor3
                        ,SensorStatusSensor3 = @SensorStatusSensor3
                        ,TemperatureSensor3 = ISNULL(@TemperatureSensor3, 0)
                        ,TemperatureUnitSensor3 = @TemperatureUnitSensor3
                        ,NoteSensor3 = @NoteSensor3
                        ,CondValueSensor3 = @CondValueSensor3
                        ,CondUnitSensor3 = @CondUnitSensor3
                        ,CondCommentSensor3 = @CondCommentSensor3
                        ,MeasuringPointSensor4 = @MeasuringPointSensor4
                        ,GuidSensor4 = @GuidSensor4
                        ,Pmc1NameSensor4 = @Pmc1NameSensor4
                        ,Pmc1ValueSensor4 = @Pmc1ValueSensor4
                        ,Pmc1UnitSensor4 = @Pmc1UnitSensor4
                        ,SensorStatusSensor4 = @SensorStatusSensor4
                        ,TemperatureSensor4 = ISNULL(@TemperatureSensor4, 0)
                        ,TemperatureUnitSensor4 = @TemperatureUnitSensor4
                        ,NoteSensor4 = @NoteSensor4
                        ,CondValueSensor4 = @CondValueSensor4
                        ,CondUnitSensor4 = @CondUnitSensor4
                        ,CondCommentSensor4 = @CondCommentSensor4
                        ,MeasuringPointSensor5 = @MeasuringPointSensor5
                        ,GuidSensor5 = @GuidSensor5
                        ,Pmc1NameSensor5 = @Pmc1NameSensor5
                        ,Pmc1ValueSensor5 = @Pmc1ValueSensor5
                        ,Pmc1UnitSensor5 = @Pmc1UnitSensor5
                        ,SensorStatusSensor5 = @SensorStatusSensor5
                        ,TemperatureSensor5 = ISNULL(@TemperatureSensor5, 0)
                        ,TemperatureUnitSensor5 = @TemperatureUnitSensor5
                        ,NoteSensor5 = @NoteSensor5
                        ,CondValueSensor5 = @CondValueSensor5
                        ,CondUnitSensor5 = @CondUnitSensor5
                        ,CondCommentSensor5 = @CondCommentSensor5
                        ,MeasuringPointSensor6 = @MeasuringPointSensor6
                        ,GuidSensor6 = @GuidSensor6
                        ,Pmc1NameSensor6 = @Pmc1NameSensor6
                        ,Pmc1ValueSensor6 = @Pmc1ValueSensor6
                        ,Pmc1UnitSensor6 = @Pmc1UnitSensor6
                        ,SensorStatusSensor6 = @SensorStatusSensor6
                        ,TemperatureSensor6 = ISNULL(@TemperatureSensor6, 0)
                        ,TemperatureUnitSensor6 = @TemperatureUnitSensor6
                        ,CondValueSensor6 = @CondValueSensor6
                        ,CondUnitSensor6 = @CondUnitSensor6
                        ,CondCommentSensor6 = @CondCommentSensor6
                        ,NoteSensor6 = @NoteSensor6
                        ,NoteTemperature = @NoteTemperature
	                WHERE Id = @Id";

            var updateVCDSUWaveDataCommand = new SQLiteCommand(updateQuery, Connection.connection);
#if OLD_MODEL // WeldetixSuWaveModel.DateTime is not on the current model
            updateVCDSUWaveDataCommand.Parameters.Add("@Timestamp", System.Data.DbType.DateTime).Value = data.DateTime;
            updateVCDSUWaveDataCommand.Parameters.Add("@TimestampOriginal", System.Data.DbType.DateTime).Value = data.DateTime;
#endif
            updateVCDSUWaveDataCommand.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = data.ExperimentId;
            updateVCDSUWaveDataCommand.Parameters.Add("@IsWave", System.Data.DbType.Boolean).Value = data.IsVCDSUWave;

            await updateVCDSUWaveDataCommand.ExecuteNonQueryAsync();
        }

        public async Task<bool> SaveExperimentStartExtraData(ExperimentStartExtraData weldetixData)
        {
            // Inserts one start-extra row. Columns after Guid come from ActionBar.
            var cmd = @"INSERT INTO ExperimentStartExtra
	                (
		                ExperimentId,
                        Guid,
		                ExtraId,
		                InteractionAreaId,
		                SensorId,
		                ActionNameId,
		                Value,
		                ActionValue,
		                Timestamp
	                )
	                VALUES
	                (
                        @ExperimentId,
                        @Guid,
						@ExtraId,
						@InteractionAreaId,
						@SensorId,
						@ActionNameId,
						@Value,
						@ActionValue,
						@Timestamp
	                )";

            var command = new SQLiteCommand(cmd, connection.connection);
            command.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = weldetixData.ExperimentId;
            command.Parameters.Add("@Guid", System.Data.DbType.String).Value = weldetixData.Guid;

            // Without an ActionBar, only ExperimentId and Guid are bound.
#if OLD_MODEL // ExperimentStartExtraData.ActionBar is not on the current model
            if (weldetixData.ActionBar != null)
            {
                command.Parameters.Add("@ExtraId", System.Data.DbType.String).Value = weldetixData.ActionBar.ExtraId;
                command.Parameters.Add("@InteractionAreaId", System.Data.DbType.Int32).Value = weldetixData.ActionBar.InteractionAreaId;
                command.Parameters.Add("@SensorId", System.Data.DbType.Int32).Value = weldetixData.ActionBar.SensorId;
                command.Parameters.Add("@ActionNameId", System.Data.DbType.Int32).Value = weldetixData.ActionBar.ActionName;
                // Empty optional values are stored as SQL NULL rather than as a default number.
                command.Parameters.Add("@Value", System.Data.DbType.String).Value = weldetixData.ActionBar.Value.HasValue ? (object)weldetixData.ActionBar.Value.Value : DBNull.Value;
                // ActionValue follows the same rule as Value: NULL when it has no value.
                command.Parameters.Add("@ActionValue", System.Data.DbType.String).Value = weldetixData.ActionBar.ActionValue.HasValue ? (object)weldetixData.ActionBar.ActionValue.Value : DBNull.Value;
                command.Parameters.Add("@Timestamp", System.Data.DbType.DateTime).Value = weldetixData.ActionBar.Timestamp;
            }
#endif

            // True when at least one row was inserted.
            return await command.ExecuteNonQueryAsync() > 0;
        }

        /// <summary>
        /// Read an experiment data record.
        /// </summary>
        /// <param name="reader"></param>
        private ExperimentData ReadExperimentData(SQLiteDataReader reader)
        {
            // Maps one result row from the generated ExperimentData query. Each field is read by
            // column name, so the names in the SELECT must match the property names used here.
            return new ExperimentData
            {
                // Data from sensor 1.
                Timestamp = Extensions.GetStringOrNull(reader, "Timestamp"),
                TimestampOriginal = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TimestampOriginal)),
                ExperimentId = new Guid(Extensions.GetStringOrNull(reader, "ExperimentId")),
                MeasuringPointSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor1)),
                GuidSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor1)),
                Pmc1NameSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor1)),
                Pmc1ValueSensor1 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor1)),
                Pmc1UnitSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor1)),
                SensorStatusSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor1)),
                TemperatureSensor1 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor1)),
                TemperatureUnitSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor1)),
                NoteSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor1)),
                CondValueSensor1 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor1)),
                CondUnitSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor1)),
                CondCommentSensor1 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor1)),

                // Data from sensor 2.
                MeasuringPointSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor2)),
                GuidSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor2)),
                Pmc1NameSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor2)),
                Pmc1ValueSensor2 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor2)),
                Pmc1UnitSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor2)),
                SensorStatusSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor2)),
                TemperatureSensor2 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor2)),
                TemperatureUnitSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor2)),
                NoteSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor2)),
                CondValueSensor2 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor2)),
                CondUnitSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor2)),
                CondCommentSensor2 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor2)),

                // Data from sensor 3.
                MeasuringPointSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor3)),
                GuidSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor3)),
                Pmc1NameSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor3)),
                Pmc1ValueSensor3 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor3)),
                Pmc1UnitSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor3)),
                SensorStatusSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor3)),
                TemperatureSensor3 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor3)),
                TemperatureUnitSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor3)),
                NoteSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor3)),
                CondValueSensor3 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor3)),
                CondUnitSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor3)),
                CondCommentSensor3 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor3)),

                // Data from sensor 4.
                MeasuringPointSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor4)),
                GuidSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor4)),
                Pmc1NameSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor4)),
                Pmc1ValueSensor4 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor4)),
                Pmc1UnitSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor4)),
                SensorStatusSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor4)),
                TemperatureSensor4 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor4)),
                TemperatureUnitSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor4)),
                NoteSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor4)),
                CondValueSensor4 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor4)),
                CondUnitSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor4)),
                CondCommentSensor4 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor4)),

                // Data from sensor 5.
                MeasuringPointSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor5)),
                GuidSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor5)),
                Pmc1NameSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor5)),
                Pmc1ValueSensor5 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor5)),
                Pmc1UnitSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor5)),
                SensorStatusSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor5)),
                TemperatureSensor5 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor5)),
                TemperatureUnitSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor5)),
                NoteSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor5)),
                CondValueSensor5 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor5)),
                CondUnitSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor5)),
                CondCommentSensor5 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor5)),

                // Data from sensor 6.
                MeasuringPointSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.MeasuringPointSensor6)),
                GuidSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.GuidSensor6)),
                Pmc1NameSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1NameSensor6)),
                Pmc1ValueSensor6 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.Pmc1ValueSensor6)),
                Pmc1UnitSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.Pmc1UnitSensor6)),
                SensorStatusSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.SensorStatusSensor6)),
                TemperatureSensor6 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.TemperatureSensor6)),
                TemperatureUnitSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.TemperatureUnitSensor6)),
                CondValueSensor6 = Extensions.GetFloatOrNull(reader, nameof(ExperimentData.CondValueSensor6)),
                CondUnitSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondUnitSensor6)),
                CondCommentSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.CondCommentSensor6)),
                NoteSensor6 = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteSensor6)),
                NoteTemperature = Extensions.GetStringOrNull(reader, nameof(ExperimentData.NoteTemperature)),
            };
        }

        public async Task<System.Collections.Generic.List<ExperimentData>> LoadExperimentData(LoadExperimentDataParameter loadExperimentParameter)
        {
            // Builds the base SELECT over ExperimentData (one row per timestamp) together with the six
            // joined sensor subqueries.
            string query = GenerateExperimentDataQuery();

            // The base query and the interval step are combined into the final command text by the
            // overload taking a string.
            string cmd = LoadExperimentData(query, loadExperimentParameter.IntervalStep);

            var command = new SQLiteCommand(cmd, connection.connection);
            command.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = loadExperimentParameter.ExperimentId;
            command.Parameters.Add("@IntervalStep", System.Data.DbType.Int32).Value = loadExperimentParameter.IntervalStep;

#if OLD_MODEL // LoadExperimentDataParameter.HiddenSensors is not on the current model
            if (loadExperimentParameter.HiddenSensors != null)
            {
                // Hidden sensors are passed as one comma-separated string.
                command.Parameters.Add("@HiddenSensors", System.Data.DbType.String).Value = string.Join(",", loadExperimentParameter.HiddenSensors);
            }
            else
#endif
            {
                // With no hidden list given, six zeros are sent, one per sensor.
                command.Parameters.Add("@HiddenSensors", System.Data.DbType.String).Value = "0,0,0,0,0,0";
            }

            var errorMessage = "Error while loading the Experiment data:";
            try
            {
                // Rows are read in the order the query returns them and mapped one by one.
                var reader = (SQLiteDataReader)await command.ExecuteReaderAsync();
                var data = new List<ExperimentData>();

                while (await reader.ReadAsync())
                {
                    var record = ReadExperimentData(reader);

                    data.Add(record);
                }

                return data;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"{errorMessage}{ex}");
            }

            // On any failure, callers get an empty list, never null.
            return new System.Collections.Generic.List<ExperimentData>();
        }
        /// <summary>
        /// Generate experiment data query.
        /// </summary>
        private string GenerateExperimentDataQuery()
        {
            // Column order is the base columns, then sensors 1 to 6, with rows sorted by Timestamp
            // ascending. ExperimentData holds one row per sensor and timestamp, so the base row of a
            // timestamp is its first row (lowest Id), giving one row per timestamp; each sensor part
            // joins sensor N's row of that timestamp. @ExperimentId is used both here and inside every
            // sensor subquery, so one binding covers them all.
            return $@"{GenerateFirstQueryPart()}, s1.*, s2.*, s3.*, s4.*, s5.*, s6.* FROM ExperimentData as b{GenerateSensorPart(1)}{GenerateSensorPart(2)}{GenerateSensorPart(3)}{GenerateSensorPart(4)}{GenerateSensorPart(5)}{GenerateSensorPart(6)}
                    WHERE b.ExperimentId = @ExperimentId AND b.Id IN (SELECT MIN(c.Id) FROM ExperimentData as c WHERE c.ExperimentId = @ExperimentId GROUP BY c.Timestamp)
                    ORDER BY b.Timestamp ASC";
        }

        /// <summary>
        /// Generate sensor part.
        /// </summary>
        /// <param name="index"></param>
        private string GenerateSensorPart(int index)
        {
            // {0} is replaced by the sensor number in the aliases, the column suffixes and the view
            // name. Index must therefore be 1 to 6 to match the Sensor1 to Sensor6 views. The part is
            // a LEFT JOIN on the base row's timestamp, so a timestamp without a row of sensor N gives
            // NULL in its columns.
            return string.Format(
                @" LEFT JOIN (SELECT a{0}.Timestamp as TimestampSensor{0}, a{0}.MeasuringPointSensor{0}, a{0}.GuidSensor{0}, a{0}.Pmc1NameSensor{0}, a{0}.Pmc1ValueSensor{0}, a{0}.Pmc1UnitSensor{0}, a{0}.SensorStatusSensor{0}, 
                    a{0}.TemperatureSensor{0}, a{0}.TemperatureUnitSensor{0}, a{0}.NoteSensor{0}, a{0}.CondValueSensor{0}, a{0}.CondUnitSensor{0}, a{0}.CondCommentSensor{0}
                    FROM Sensor{0} as a{0} WHERE a{0}.ExperimentId = @ExperimentId AND a{0}.Hidden = 0) as s{0} ON s{0}.TimestampSensor{0} = b.Timestamp",
                index);
        }

        /// <summary>
        /// Generate first query part.
        /// </summary>
        private string GenerateFirstQueryPart()
        {
            // TimestampOriginal falls back to Timestamp whenever TimestampMod is NULL or an empty
            // string. The columns are named as the ExperimentData properties ReadExperimentData fills.
            return @"SELECT
                b.Timestamp, 
                CASE WHEN b.TimestampMod IS NULL OR b.TimestampMod = '' THEN b.Timestamp ELSE b.TimestampMod END as TimestampOriginal, 
                b.ExperimentId,
                b.Note_Temperature as NoteTemperature";
        }

        /// <summary>
        /// Gets the ExperimentDatas records.
        /// </summary>
        /// <param name="experimentId"></param>
        /// <param name="eventDatetime"></param>
        /// <param name="guid"></param>
        public async Task<int> GetExperimentDataId(string experimentId, string eventDatetime, string guid)
        {
            // Matches on experiment and exact timestamp text only.
            string cmd = "SELECT Id FROM ExperimentData Where ExperimentId = @ExperimentId AND Timestamp = @Timestamp";

            var command = new SQLiteCommand(cmd, Connection.connection);

            command.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;

            command.Parameters.Add("@GUID", System.Data.DbType.String).Value = guid;

            command.Parameters.Add("@Timestamp", System.Data.DbType.String).Value = eventDatetime;

            try
            {
                var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // Returns the Id of the first matching row.
                    return Convert.ToInt32(reader["Id"].ToString());
                }
            }
            catch (Exception ex)
            {
            }

            // Zero means no matching row, or that the lookup failed.
            return 0;
        }

        /// <summary>
        /// Save Events.
        /// </summary>
        /// <param name="experimentDataId"></param>
        /// <param name="experimentId"></param>
        /// <param name="dateTime"></param>
        /// <param name="fieldName"></param>
        /// <param name="newValue"></param>
        public async Task<int> SaveEvents(int? experimentDataId, string experimentId, string dateTime, string fieldName, double newValue)
        {
            // Check if exists the events or not
            var query = "SELECT * from Event where ExperimentDataId = @experimentDataId And ExperimentId = @ExperimentId And EventDatetime = @EventDatetime And FieldName = @FieldName";
            // The exact-match check on data id, experiment, time and field decides for every field
            // but Note_Temperature, which checkExtra below decides.
            var check = new SQLiteCommand(query, connection.connection);
            check.Parameters.Add("@experimentDataId", System.Data.DbType.Int32).Value = experimentDataId;
            check.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;
            check.Parameters.Add("@EventDatetime", System.Data.DbType.String).Value = dateTime;
            check.Parameters.Add("@FieldName", System.Data.DbType.String).Value = fieldName;

            var foundEvent = new { Id = 0 };
            // checkExtra is run for a temperature note only. If several rows match, the Id of the
            // last row read is kept.
            var queryExtra = @"SELECT * from Event where ExperimentId = @experimentId1 And EventDatetime = @EventDatetime1";
            if (fieldName == "Note_Temperature")
            {
                // For a temperature note, only events named Note_Temperature or Temperature count
                // as existing.
                queryExtra = @"SELECT * from Event where ExperimentId = @experimentId1 And EventDatetime = @EventDatetime1 And (FieldName = 'Note_Temperature' OR FieldName = 'Temperature') ";
            }
            var checkExtra = new SQLiteCommand(queryExtra, connection.connection);
            checkExtra.Parameters.Add("@experimentId1", System.Data.DbType.String).Value = experimentId;
            checkExtra.Parameters.Add("@EventDatetime1", System.Data.DbType.String).Value = dateTime;
            var reader2 = await (fieldName == "Note_Temperature" ? checkExtra : check).ExecuteReaderAsync();
            while (await reader2.ReadAsync())
            {
                foundEvent = new
                {
                    Id = int.Parse(reader2["Id"].ToString()),
                };
            }


            // A temperature note that already has an event updates that note's value and data id
            // in place.
            if (fieldName == "Note_Temperature" && foundEvent.Id > 0)
            {
                var update = "Update Event set ExperimentDataId = @ExperimentDataId, NewValue = @NewValue where ExperimentId = @ExperimentId And EventDatetime = @EventDatetime AND FieldName = 'Note_Temperature'";

                var cmd = new SQLiteCommand(update, connection.connection);
                cmd.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;
                cmd.Parameters.Add("@ExperimentDataId", System.Data.DbType.String).Value = experimentDataId;
                cmd.Parameters.Add("@EventDatetime", System.Data.DbType.String).Value = dateTime;
                cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = fieldName;
                cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = newValue;

                // Runs synchronously and returns the number of affected rows.
                return cmd.ExecuteNonQuery();
            }
            else if (foundEvent.Id == 0)
            {
                var insert = @"Insert Into Event (ExperimentId, ExperimentDataId, EventDatetime, FieldName, NewValue) VALUES (@ExperimentId, @ExperimentDataId, @EventDatetime, @FieldName, @NewValue)";

                var cmd = new SQLiteCommand(insert, connection.connection);

                cmd.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;
                cmd.Parameters.Add("@ExperimentDataId", System.Data.DbType.String).Value = experimentDataId;
                cmd.Parameters.Add("@EventDatetime", System.Data.DbType.String).Value = dateTime;
                cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = fieldName;
                cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = newValue;

                return cmd.ExecuteNonQuery();
            }
            else if (foundEvent.Id > 0)
            {
                var update = "Update Event set ExperimentDataId=@ExperimentDataId, NewValue = @NewValue where ExperimentId = @ExperimentId And EventDatetime = @EventDatetime And FieldName = @FieldName";

                var cmd = new SQLiteCommand(update, connection.connection);

                cmd.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;
                cmd.Parameters.Add("@ExperimentDataId", System.Data.DbType.String).Value = experimentDataId;
                cmd.Parameters.Add("@EventDatetime", System.Data.DbType.String).Value = dateTime;
                cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = fieldName;
                cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = newValue;
                return cmd.ExecuteNonQuery();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Get number of data intervals.
        /// </summary>
        /// <param name="experimentId"></param>
        /// <param name="maxNumberOfDataPoints"></param>
        /// <param name="intervalStep"></param>
        public async Task<int> GetNumberOfDataIntervals(string experimentId, int maxNumberOfDataPoints, int intervalStep)
        {
            // Caps the number of chart intervals at maxNumberOfDataPoints. Below that cap it
            // divides the count of rows the data query gives (one per sampling time; ExperimentData
            // holds one row per sensor and time) by intervalStep as whole numbers and adds one more
            // interval when the division leaves a remainder. For example, 23 or 27 rows with intervalStep
            // 10 and maxNumberOfDataPoints 100 give 2, plus 1 for the remainder, so 3 intervals.
            // 2000 rows with the same settings are not below 1000, so the result is 100. An
            // experiment with no rows gives 0.
            var query = @"SELECT
                (CASE WHEN Count(DISTINCT a1.Timestamp) < @maxNumberOfDataPoints * @intervalStep
                THEN Count(DISTINCT a1.Timestamp) / @intervalStep + (CASE WHEN Count(DISTINCT a1.Timestamp) % @intervalStep > 0 THEN 1 ELSE 0 END)
                ELSE @maxNumberOfDataPoints END)     as AmountOfDataIntervals
                    FROM ExperimentData as a1
                    WHERE ExperimentId = @ExperimentId";
            var command = new SQLiteCommand(query, Connection.connection);

            command.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = experimentId;
            command.Parameters.Add("@maxNumberOfDataPoints", System.Data.DbType.Int32).Value = maxNumberOfDataPoints;
            command.Parameters.Add("@intervalStep", System.Data.DbType.Int32).Value = intervalStep;

            try
            {
                var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // The aggregate always yields a single row, so the loop returns on its first
                    // pass.
                    return Convert.ToInt32(reader["AmountOfDataIntervals"]);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in method GetNumberOfDataIntervals. Exception: {ex}");
            }

            // Reached when the query returns no row or throws. Callers get 0 intervals in both
            // cases.
            return 0;
        }

        /// <summary>
        /// Save note.
        /// </summary>
        /// <param name="temperatureSensor"></param>
        /// <param name="record"></param>
        public async Task SaveNote(string temperatureSensor, ExperimentData record)
        {
            // Check if exists the events or not
            var query = "SELECT Id, ExperimentId, Timestamp, Note_Temperature FROM ExperimentData where ExperimentId = @ExperimentId AND Timestamp  = @Timestamp";
            var check = new SQLiteCommand(query, connection.connection);

            check.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = record.ExperimentId;
            check.Parameters.Add("@Timestamp", System.Data.DbType.String).Value = record.Timestamp;

            // -1 stays in place when no row matches, so the method then returns without touching
            // any event or note.
            var id = -1;
            var reader = await check.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                id = Convert.ToInt32(reader["Id"]);
            }

            if (id <= 0)
            {
                return;
            }

            // Updates the chosen sensor's temperature event at this experiment and time.
            var update = "Update Event set ExperimentDataId = @ExperimentDataId, NewValue = @NewValue where ExperimentId = @ExperimentId And EventDatetime = @EventDatetime And FieldName = @FieldName";

            var cmd = new SQLiteCommand(update, connection.connection);

            cmd.Parameters.Add("@ExperimentId", System.Data.DbType.String).Value = record.ExperimentId;
            cmd.Parameters.Add("@ExperimentDataId", System.Data.DbType.String).Value = id;
            cmd.Parameters.Add("@EventDatetime", System.Data.DbType.String).Value = record.Timestamp;

            // Only SID1 to SID6 update the event. Any other value skips the event update, but the
            // note below is still written.
            switch (temperatureSensor)
            {
                case "SID1":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor1";
                    // The cast requires TemperatureSensorN to have a value. Casting a null
                    // nullable throws InvalidOperationException.
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor1;
                    await cmd.ExecuteNonQueryAsync();

                    break;
                case "SID2":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor2";
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor2;
                    await cmd.ExecuteNonQueryAsync();

                    break;
                case "SID3":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor3";
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor3;
                    await cmd.ExecuteNonQueryAsync();

                    break;
                case "SID4":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor4";
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor4;
                    await cmd.ExecuteNonQueryAsync();

                    break;
                case "SID5":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor5";
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor5;
                    await cmd.ExecuteNonQueryAsync();

                    break;
                case "SID6":
                    cmd.Parameters.Add("@FieldName", System.Data.DbType.String).Value = "Temperature_Sensor6";
                    cmd.Parameters.Add("@NewValue", System.Data.DbType.Double).Value = (double)record.TemperatureSensor6;
                    await cmd.ExecuteNonQueryAsync();

                    break;
            }

            // Marks the row by storing the record's timestamp in Note_Temperature.
            var updateNote = new SQLiteCommand("Update ExperimentData set Note_Temperature = @NoteTemperature where Id = @Id", connection.connection);
            updateNote.Parameters.Add("@NoteTemperature", System.Data.DbType.String).Value = record.Timestamp;
            updateNote.Parameters.Add("@Id", System.Data.DbType.Int32).Value = id;
            await updateNote.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Save Y axis configuration.
        /// </summary>
        /// <param name="configuration"></param>
        public async Task SaveYAxisConfiguration(YAxisConfiguration[] configuration)
        {
            // A null or empty array returns before the delete, so the stored configuration is
            // kept.
            if (configuration == null || !configuration.Any())
                return;

            // Ids are assigned 1 to 6 in array order.
            var yAxisConfigurationId = 1;
            // The whole table is cleared first, so the new array fully replaces the old
            // configuration.
            const string deleteQuery = @"DELETE FROM YAxisConfiguration;";
            const string insertQuery = @"INSERT INTO YAxisConfiguration (Id, SensorNumberId) 
                                              VALUES (@Id, @SensorNumberId);";

            var deleteCommand = new SQLiteCommand(deleteQuery, connection.connection);
            await deleteCommand.ExecuteNonQueryAsync();

            var insertCommand = new SQLiteCommand(insertQuery, connection.connection);
            foreach (var c in configuration)
            {
                // At most six entries are stored; any further entries are ignored.
                if (yAxisConfigurationId >= 7)
                {
                    break;
                }

                // Parameters are cleared so the same command can be reused for each row.
                insertCommand.Parameters.Clear();
                insertCommand.Parameters.Add("@Id", System.Data.DbType.Int32).Value = yAxisConfigurationId++;
                insertCommand.Parameters.Add("@SensorNumberId", System.Data.DbType.String).Value = c.Guid;

                await insertCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Save yaxes scale.
        /// </summary>
        /// <param name="axesScale"></param>
        public async Task SaveAxesScale(AxisScale[] axesScale)
        {
            // A null or empty array returns before the delete, so the stored scales are kept.
            if (axesScale == null || !axesScale.Any())
            {
                return;
            }

            // Every existing scale is removed first, then one row per array entry is added. Unlike
            // the Y-axis configuration, there is no cap on the number of rows.
            const string deleteQuery = @"DELETE FROM AxisScale;";
            const string insertQuery = @"INSERT INTO AxisScale (Scale, Sensor) 
                                              VALUES (@Scale, @Sensor);";

            var deleteCommand = new SQLiteCommand(deleteQuery, connection.connection);
            await deleteCommand.ExecuteNonQueryAsync();

            var insertCommand = new SQLiteCommand(insertQuery, connection.connection);
            foreach (var axisScale in axesScale)
            {
                // Parameters are cleared so the same command can be reused for each scale.
                insertCommand.Parameters.Clear();
#if OLD_MODEL // AxisScale.Scale and Sensor are not on the current model
                insertCommand.Parameters.Add("@Scale", System.Data.DbType.String).Value = axisScale.Scale;
                insertCommand.Parameters.Add("@Sensor", System.Data.DbType.String).Value = axisScale.Sensor;
#endif

                await insertCommand.ExecuteNonQueryAsync();
            }
        }
        #endregion
    }
}
