/*
 * Reads and updates experiment rows and writes per-sensor readings in SQLite, all through the one
 * shared connection exposed by Connection.SqliteConnection. Queries are built from column-name
 * constants, with caller values passed as SQLite parameters, and rows are mapped with GetValue<T>.
 * SaveTemperatureGlucoseData runs an insert command prepared by the caller, then takes the
 * connection's LastInsertRowId as the key for the glucose-type data and events saved after it.
 * Nothing else may insert on that connection between those two steps. SaveLostCondition writes -1
 * into several value columns of the latest data for one sensor.
 */
using Arc.Communication.Common.Data;
using ArcAir.Common;
using ArcAir.DatabaseLayer.Queries.Parameters;
using ArcAir.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery : BaseQuery
    {
        #region Methods: New Implementation

        /// <summary>
        /// Reads all experiments from the database.
        /// </summary>
        /// <param name="automationProtocolId">Automation ID</param>
        /// <returns>List of experiments</returns>
        public async Task<List<Experiment>> LoadExperiments(string automationProtocolId)
        {
            // Stays empty and is still returned when no experiment has the given automation
            // protocol.
            var experiments = new List<Experiment>();

            // Only the id and name are read, sorted by name, so these experiments carry none of
            // the other fields that LoadExperimentById fills.
            var selectQuery = $@"
SELECT
    {Experiments.GUID}
    ,{Experiments.NAME}
FROM {Experiments.TABLE_NAME}
WHERE {Experiments.AUTOMATION_PROTOCOL} = @{ExperimentsParams.AUTOMATION_PROTOCOL}
ORDER BY {Experiments.NAME}";

            using (var selectCommand = this.Connection.SqliteConnection.CreateCommand())
            {
                selectCommand.CommandText = selectQuery;
                selectCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.AUTOMATION_PROTOCOL, automationProtocolId));

                // The query itself runs synchronously; only the row-by-row reads are awaited.
                using (var selectReader = selectCommand.ExecuteReader())
                {
                    while (await selectReader.ReadAsync())
                    {
                        // new Guid throws if the stored GUID text is not in a format Guid accepts,
                        // which aborts the whole load.
                        var experiment = new Experiment
                        {
                            Id = new Guid(selectReader.GetValue<string>(Experiments.GUID)),
                            Name = selectReader.GetValue<string>(Experiments.NAME)
                        };
                        experiments.Add(experiment);
                    }
                }
            }

            return experiments;
        }

        public async Task<Experiment> LoadExperimentById(string experimentID)
        {
            // Returned as is when no row matches, so a missing id yields this freshly constructed
            // Experiment rather than null.
            Experiment experiment = new Experiment();
            var selectQuery = $@"
SELECT
    {Experiments.GUID}
    ,{Experiments.NAME}
    ,{Experiments.BATCH_NAME}
    ,{Experiments.SAMPLING_TIME}
    ,{Experiments.TEMPERATURE_SENSOR}
    ,{Experiments.START_DATETIME}
    ,{Experiments.AUTOMATIC_Y_SCALE}
    ,{Experiments.ACTIVE}
    ,{Experiments.SAVE_DATA_PATH}
    ,{Experiments.DATA_LOGIN}
    ,{Experiments.COMMENTARY}
    ,{Experiments.SORT_ORDER}
FROM {Experiments.TABLE_NAME}
WHERE {Experiments.GUID} = @{ExperimentsParams.GUID}";

            using (var selectCommand = this.Connection.SqliteConnection.CreateCommand())
            {
                selectCommand.CommandText = selectQuery;
                selectCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.GUID, experimentID));
                using (var selectReader = selectCommand.ExecuteReader())
                {
                    // If several rows shared the id, each would overwrite the same object and the
                    // last one read would win.
                    while (await selectReader.ReadAsync())
                    {
                        experiment.Id = new Guid(selectReader.GetValue<string>(Experiments.GUID));
                        experiment.Name = selectReader.GetValue<string>(Experiments.NAME);
                        experiment.BatchName = selectReader.GetValue<string>(Experiments.BATCH_NAME);
                        experiment.SamplingTime = selectReader.GetValue<int>(Experiments.SAMPLING_TIME);
                        experiment.TemperatureSensor = selectReader.GetValue<string>(Experiments.TEMPERATURE_SENSOR);
                        // DateTime.Parse reads the stored text with the current culture and throws
                        // if it cannot be parsed.
                        experiment.StartDate = DateTime.Parse(selectReader.GetValue<string>(Experiments.START_DATETIME));
                        experiment.AutoScale = selectReader.GetValue<bool>(Experiments.AUTOMATIC_Y_SCALE);
                        experiment.Active = selectReader.GetValue<bool>(Experiments.ACTIVE);
                        // ExportPath is the only string here that is turned into an empty string
                        // when null; the others keep whatever GetValue returns.
                        experiment.ExportPath = selectReader.GetValue<string>(Experiments.SAVE_DATA_PATH) ?? string.Empty;
                        experiment.DataLogin = selectReader.GetValue<bool>(Experiments.DATA_LOGIN);
                        experiment.Comment = selectReader.GetValue<string>(Experiments.COMMENTARY);
                        // These nested loads use experiment.Id, so they must come after it is set
                        // above, and they run while this reader is still open on the same
                        // connection.
                        experiment.SensorOrder = await this.GetSensorOrder(experiment.Id);
                        experiment.Sensors = await this.GetSensorsByDevice(experiment.Id);
                        experiment.SortOrder = selectReader.GetValue<int>(Experiments.SORT_ORDER);
                    }
                }
            }
            return experiment;
        }

        /// <summary>
        /// Update Experiment Is Active parameter
        /// </summary>
        /// <param name="id">Experiment Guid</param>
        /// <param name="value">Active parameter</param>
        /// <returns></returns>
        public async Task ToggleActiveExperiment(string id, bool value)
        {
            // The number of affected rows is not checked, so an unknown id changes nothing and
            // raises no error.
            var updateQuery = $@"
UPDATE {Experiments.TABLE_NAME}
SET {Experiments.ACTIVE} = @{ExperimentsParams.ACTIVE}
WHERE {Experiments.GUID} = @{ExperimentsParams.GUID}";

            using (var updateCommand = this.Connection.SqliteConnection.CreateCommand())
            {
                updateCommand.CommandText = updateQuery;
                updateCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.GUID, id));
                updateCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.ACTIVE, value));

                await updateCommand.ExecuteNonQueryAsync();
            }
        }

        public async Task<bool> CheckAutomationIdNotUsed(string idAutomationProtocol)
        {
            // Task.Run moves the synchronous ExecuteScalar off the calling thread.
            return await Task.Run(() =>
            {
                // This starting value is always overwritten before it is returned.
                var used = true;

                // The shared connection is only borrowed here: it is not disposed.
                var selectConnection = this.Connection.SqliteConnection;
                {
                    string command = $"SELECT COUNT(1) FROM {Experiments.TABLE_NAME} WHERE {Experiments.AUTOMATION_PROTOCOL}=@{ExperimentsParams.AUTOMATION_PROTOCOL}";
                    var selectCommand = new SQLiteCommand(command, selectConnection);
                    selectCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.AUTOMATION_PROTOCOL, idAutomationProtocol));
                    // The result is true only when the count is exactly 1. For example, a count of
                    // 0 gives false, and a count of 2 also gives false.
                    used = selectCommand.ExecuteScalar().ToString() == "1";
                }

                return used;
            });
        }

        /// <summary>
        /// Temperatuer glucose sensor data
        /// </summary>
        /// <param name="insertCommand">Prepared insert command</param>
        /// <param name="data">Experiment data</param>
        /// <returns></returns>
        public async Task SaveTemperatureGlucoseData(SQLiteCommand insertCommand, ExperimentData data)
        {
            // Parameters are appended to the caller's command, whose text must already hold
            // matching placeholders. Only the Sensor2 fields of the data are bound.
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.PM1_VALUE_SENSOR, data.Pmc1ValueSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.PM1_UNIT_SENSOR, data.Pmc1UnitSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.SENSOR_STATUS, data.SensorStatusSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.TEMPERATURE_SENSOR, data.TemperatureSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.TEMPERATURE_UNIT_SENSOR, data.TemperatureUnitSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.NOTE_SENSOR, data.NoteSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.COND_VALUE_SENSOR, data.CondValueSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.COND_UNIT_SENSOR, data.CondUnitSensor2));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.GUID, data.GuidSensor2));

            // The insert must finish before LastInsertRowId is read, or the id would belong to an
            // earlier insert.
            await insertCommand.ExecuteNonQueryAsync();

            // LastInsertRowId is the rowid of the most recent insert on this shared connection.
            // That is why the three saves and the events below are all keyed to the row just
            // written.
            var experimentDataId = (int)this.Connection.SqliteConnection.LastInsertRowId;

            // Weldetix Glucose Data
            await this.SaveWeldetixData(data.WeldetixDataSensor2, experimentDataId, data.ExperimentId.ToString());
            // Dencyte Glucose data
            await this.SaveWeldetixData(data.DencyteeDataSensor2, experimentDataId, data.ExperimentId.ToString());
            // Glucose Data
            await this.SaveWeldetixData(data.GlucoseDataSensor2, experimentDataId, data.ExperimentId.ToString());

            // Save events
            if (data.Events != null)
            {
                // Only events whose Guid equals GuidSensor2 are stored; the rest are skipped here.
                // Their times are formatted with ToCultureString before saving.
                foreach (var item in data.Events)
                {
                    if (item.Guid == data.GuidSensor2)
                    {
                        await this.SaveEvents(experimentDataId, data.ExperimentId.ToString(), DataTimeExtension.ToCultureString(item.EventTime), item.EventName, item.EventValue);
                    }
                }
            }
        }

        /// <summary>
        /// Save the glucose sensor data
        /// </summary>
        /// <param name="insertCommand">Prepared update command</param>
        /// <param name="data">Experiment data</param>
        /// <param name="guid">Sensor guid</param>
        /// <returns></returns>
        private async Task SaveGlucoseSensorExperData(SQLiteCommand insertCommand, ExperimentData data, string guid)
        {
            // Binds the Sensor6 fields onto the caller's prepared command; the guid argument
            // affects only the temperature note.
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.GUID, data.GuidSensor6));
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.NOTE_SENSOR, data.NoteSensor6));
            // An empty or null comment is stored as a database NULL rather than as an empty
            // string.
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.COND_COMMENT_SENSOR, string.IsNullOrEmpty(data.CondCommentSensor6) ? (object)null : data.CondCommentSensor6));
            // Example: if guid equals GuidSensor6, NoteTemperature is stored; for any other guid,
            // an empty string is stored instead.
            insertCommand.Parameters.Add(new SQLiteParameter(PmcSensorsDataParams.NOTE_TEMPERATURE, guid == data.GuidSensor6 ? data.NoteTemperature : string.Empty));

            await insertCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Save lost connection condition
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        private async Task SaveLostCondition(string guid)
        {
            // One command serves all five updates: the GUID parameter is bound once and reused as
            // CommandText changes.
            using (var updateCommand = this.Connection.SqliteConnection.CreateCommand())
            {
                updateCommand.Parameters.Add(new SQLiteParameter(ExperimentsParams.GUID, guid));
                // The subquery takes the Sensor value of the row for this GUID with the highest
                // Sensor, then the latest Pm1DateTimeSensor. The outer update then changes every
                // row sharing that Sensor value. If no row has the GUID, the subquery yields NULL
                // and no row matches.
                updateCommand.CommandText = $@"UPDATE {PmcSensorsData.TABLE_NAME} SET {PmcSensorsData.COND_VALUE_SENSOR} = '-1' WHERE Sensor = (SELECT Sensor FROM PmcSensorsData WHERE GUID=@{ExperimentsParams.GUID} ORDER BY Sensor DESC, Pm1DateTimeSensor DESC Limit 1);";
                await updateCommand.ExecuteNonQueryAsync();

                // Each column is set by its own statement, run in order with no transaction, so a
                // failure partway leaves the earlier columns already set to -1.
                updateCommand.CommandText = $@"UPDATE {PmcSensorsData.TABLE_NAME} SET {PmcSensorsData.PM1_VALUE_SENSOR} = '-1' WHERE Sensor = (SELECT Sensor FROM PmcSensorsData WHERE GUID=@{ExperimentsParams.GUID} ORDER BY Sensor DESC, Pm1DateTimeSensor DESC Limit 1);";
                await updateCommand.ExecuteNonQueryAsync();

                updateCommand.CommandText = $@"UPDATE {PmcSensorsData.TABLE_NAME} SET {PmcSensorsData.PM2_VALUE_SENSOR} = '-1' WHERE Sensor = (SELECT Sensor FROM PmcSensorsData WHERE GUID=@{ExperimentsParams.GUID} ORDER BY Sensor DESC, Pm1DateTimeSensor DESC Limit 1);";
                await updateCommand.ExecuteNonQueryAsync();

                updateCommand.CommandText = $@"UPDATE {PmcSensorsData.TABLE_NAME} SET {PmcSensorsData.TEMPERATURE_SENSOR} = '-1' WHERE Sensor = (SELECT Sensor FROM PmcSensorsData WHERE GUID=@{ExperimentsParams.GUID} ORDER BY Sensor DESC, Pm1DateTimeSensor DESC Limit 1);";
                await updateCommand.ExecuteNonQueryAsync();

                // The -1 is written as the text literal '-1', the same as in the four updates
                // above.
                updateCommand.CommandText = $@"UPDATE {PmcSensorsData.TABLE_NAME} SET {PmcSensorsData.SENSOR_STATUS} = '-1' WHERE Sensor = (SELECT Sensor FROM PmcSensorsData WHERE GUID=@{ExperimentsParams.GUID} ORDER BY Sensor DESC, Pm1DateTimeSensor DESC Limit 1);";
                await updateCommand.ExecuteNonQueryAsync();
            }
        }

        #endregion
    }
}
