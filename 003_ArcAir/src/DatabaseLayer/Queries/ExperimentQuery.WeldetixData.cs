/*
 * Writes experiment records to the shared SQLite connection and opens an experiment's export.
 * SaveExperiment inserts one EXPERIMENT row from the start data. SaveExperimentSensor and
 * SaveExperimentData each receive a command prepared elsewhere, append their own parameters and
 * execute it. SaveExperimentSensor then reads the new row id and passes it to SaveWeldetixData for
 * three payloads and to SaveEvents for matching events. SaveWeldetixData writes channel rows and
 * frequency-scan rows, and OpenExperimentExport launches the stored export path and reports
 * failure as false.
 */
using Arc.Communication.Common.Data;
using ArcAir.Common;
using ArcAir.Models;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        /// <summary>
        /// Saves the weldetix data.
        /// </summary>
        /// <param name="weldetixData">The weldetix data.</param>
        /// <param name="experimentDataId">The inserted sensor row id.</param>
        /// <param name="experimentId">The experiment identifier.</param>
        private async Task SaveWeldetixData(WeldetixData weldetixData, int experimentDataId, string experimentId)
        {
            // A null payload writes nothing, which matters because the sensor path calls this for
            // three payloads and any of them may be null.
            if (weldetixData != null)
            {
                // A null or empty channel list skips only the channel table; the frequency-scan
                // block below is checked on its own, so a payload may produce scan rows without
                // channel rows.
                if (weldetixData.MeasurementChannels != null && weldetixData.MeasurementChannels.Count > 0)
                {
                    // One command is created per table and reused for every row, so the SQL text
                    // is set once and only the parameter values change per iteration.
                    using (var command = Connection.SqliteConnection.CreateCommand())
                    {
                        command.CommandText = $@"INSERT INTO MEASUREMENT_CHANNEL(CHANNEL_NO,EXPERIMENT_ID,SENSOR_NO,IS_PRIMARY,NAME,VALUE,UNIT,MIN,MAX) VALUES(@CHANNEL_NO,@EXPERIMENT_ID,@SENSOR_NO,@IS_PRIMARY,@NAME,@VALUE,@UNIT,@MIN,@MAX);";

                        foreach (var meas in weldetixData.MeasurementChannels)
                        {
                            // Clearing is required because the command is reused; without it each
                            // pass would append another full set of same-named parameters to those
                            // from earlier rows.
                            command.Parameters.Clear();
                            command.Parameters.Add(new SQLiteParameter("@CHANNEL_NO", meas.ChannelNumber));
                            command.Parameters.Add(new SQLiteParameter("@EXPERIMENT_ID", experimentId));
                            // SENSOR_NO receives experimentDataId, which SaveExperimentSensor
                            // fills with the inserted sensor row id, not a sensor index.
                            command.Parameters.Add(new SQLiteParameter("@SENSOR_NO", experimentDataId));
                            command.Parameters.Add(new SQLiteParameter("@IS_PRIMARY", meas.IsPrimary));
                            command.Parameters.Add(new SQLiteParameter("@NAME", meas.Name));
                            command.Parameters.Add(new SQLiteParameter("@VALUE", meas.Value));
                            command.Parameters.Add(new SQLiteParameter("@UNIT", meas.Unit));
                            command.Parameters.Add(new SQLiteParameter("@MIN", meas.Min));
                            command.Parameters.Add(new SQLiteParameter("@MAX", meas.Max));

                            // Each channel is a separate awaited insert in list order; an
                            // exception stops the loop and propagates, leaving rows already
                            // inserted in place.
                            await command.ExecuteNonQueryAsync();
                        }
                    }
                }

                //Finterval
                if (weldetixData.FScanValues != null && weldetixData.FScanValues.Count > 0)
                {
                    using (var command = Connection.SqliteConnection.CreateCommand())
                    {
                        // Parameter names must match the placeholders exactly, including
                        // PERMITTIVITY_UNT, which is spelled the same way in the column list and
                        // the parameter.
                        command.CommandText = $@"INSERT INTO WELDETIX_INTERVAL_VALUES(SENSOR_NO,EXPERIMENT_ID,FREQUENCY,FREQUENCY_UNIT,
                                                     PERMITTIVITY,PERMITTIVITY_UNT, 
                                                     CONDUCTIVITY, CONDUCTIVITY_UNIT) 
                                                    VALUES(@SENSOR_NO,@EXPERIMENT_ID,@FREQUENCY,@FREQUENCY_UNIT,
                                                     @PERMITTIVITY,@PERMITTIVITY_UNT, 
                                                     @CONDUCTIVITY, @CONDUCTIVITY_UNIT);";

                        foreach (var fValue in weldetixData.FScanValues)
                        {
                            command.Parameters.Clear();
                            // As in the channel insert, SENSOR_NO holds the parent sensor row id
                            // passed in as experimentDataId.
                            command.Parameters.Add(new SQLiteParameter("@SENSOR_NO", experimentDataId));
                            command.Parameters.Add(new SQLiteParameter("@EXPERIMENT_ID", experimentId));
                            command.Parameters.Add(new SQLiteParameter("@FREQUENCY", fValue.Frequency));
                            // The three units come from the payload, not from each scan value, so
                            // every row of one payload shares them; for example, three FScanValues
                            // give three rows with the same FrequencyUnit, PermittivityUnit and
                            // ConductivityUnit.
                            command.Parameters.Add(new SQLiteParameter("@FREQUENCY_UNIT", weldetixData.FrequencyUnit));
                            command.Parameters.Add(new SQLiteParameter("@PERMITTIVITY", fValue.Permittivity));
                            command.Parameters.Add(new SQLiteParameter("@PERMITTIVITY_UNT", weldetixData.PermittivityUnit));
                            command.Parameters.Add(new SQLiteParameter("@CONDUCTIVITY", fValue.Conductivity));
                            command.Parameters.Add(new SQLiteParameter("@CONDUCTIVITY_UNIT", weldetixData.ConductivityUnit));

                            await command.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the experiment.
        /// </summary>
        /// <param name="extraData">The extra data.</param>
        /// <returns></returns>
        public async Task<bool> SaveExperiment(Models.ExperimentStartExtraData extraData)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // Eighteen columns map one-to-one to the eighteen parameters added below; adding a
                // column means adding both the placeholder and its parameter.
                command.CommandText = $@"INSERT INTO EXPERIMENT(EXPERIMENT_ID,CELL_FACTOR,CELL_TYPE_MODE,SERIAL_NO,F_HIGH_UNIT,F_HIGH_VALUE,FC_UNIT,FC_VALUE,MOVING_AVERAGE,OFFSET,FIRW_VER,CONN_TYPE,CORRECT_MODEL,CHKSUM_VAL,CORRECT_MODEL_CREATION_DATE, WELDETIX_ADVANCED,SENSOR_TYPE, GUID) VALUES(@EXPERIMENT_ID,@CELL_FACTOR,@CELL_TYPE_MODE,@SERIAL_NO,@F_HIGH_UNIT,@F_HIGH_VALUE,@FC_UNIT,@FC_VALUE,@MOVING_AVERAGE,@OFFSET,@FIRW_VER,@CONN_TYPE,@CORRECT_MODEL,@CHKSUM_VAL,@CORRECT_MODEL_CREATION_DATE, @WELDETIX_ADVANCED,@SENSOR_TYPE, @GUID)";
                command.Parameters.Add(new SQLiteParameter("@EXPERIMENT_ID", extraData.ExperimentId));
                command.Parameters.Add(new SQLiteParameter("@CELL_FACTOR", extraData.CellFactor));
                command.Parameters.Add(new SQLiteParameter("@CELL_TYPE_MODE", extraData.CellTypeMode));
                command.Parameters.Add(new SQLiteParameter("@SERIAL_NO", extraData.SerialNumber));
                command.Parameters.Add(new SQLiteParameter("@F_HIGH_UNIT", extraData.FHighUnit));
                command.Parameters.Add(new SQLiteParameter("@F_HIGH_VALUE", extraData.FHighValue));
                command.Parameters.Add(new SQLiteParameter("@FC_UNIT", extraData.FcUnit));
                command.Parameters.Add(new SQLiteParameter("@FC_VALUE", extraData.FcValue));
                command.Parameters.Add(new SQLiteParameter("@MOVING_AVERAGE", extraData.MovingAverage));
                command.Parameters.Add(new SQLiteParameter("@OFFSET", extraData.Offset));
                command.Parameters.Add(new SQLiteParameter("@FIRW_VER", extraData.FirmwareVersion));
                command.Parameters.Add(new SQLiteParameter("@CONN_TYPE", extraData.ConnectionType));
                command.Parameters.Add(new SQLiteParameter("@CORRECT_MODEL", extraData.CorrelationModel));
                command.Parameters.Add(new SQLiteParameter("@CHKSUM_VAL", extraData.ChecksumValue));
                command.Parameters.Add(new SQLiteParameter("@CORRECT_MODEL_CREATION_DATE", extraData.CreationDateOfCorrelationModel));
                command.Parameters.Add(new SQLiteParameter("@WELDETIX_ADVANCED", extraData.IsWeldetixAdvanced));
                command.Parameters.Add(new SQLiteParameter("@SENSOR_TYPE", extraData.SensorType));
                command.Parameters.Add(new SQLiteParameter("@GUID", extraData.Guid));

                await command.ExecuteNonQueryAsync();
                // True is returned only after the insert completes; a failed insert throws out of
                // the method instead of returning false, so callers never see false from here.
                return true;
            }
        }

        /// <summary>
        /// Saves the experiment sensor.
        /// </summary>
        /// <param name="command">The prepared insert command.</param>
        /// <param name="experimentData">The experiment data.</param>
        private async Task SaveExperimentSensor(SQLiteCommand command, ExperimentData experimentData)
        {
            // Parameters are appended without clearing, so the caller must hand over a command
            // whose text names these placeholders and that holds no stale copies of them.
            command.Parameters.Add(new SQLiteParameter("@PMC1_VALUE_SENSOR1", experimentData.Pmc1ValueSensor1));
            command.Parameters.Add(new SQLiteParameter("@PMC1_UNIT_SENSOR1", experimentData.Pmc1UnitSensor1));
            command.Parameters.Add(new SQLiteParameter("@SENSOR_STATUS_SENSOR1", experimentData.SensorStatusSensor1));
            command.Parameters.Add(new SQLiteParameter("@TEMPERATURE_SENSOR1", experimentData.TemperatureSensor1));
            command.Parameters.Add(new SQLiteParameter("@TEMPERATURE_UNIT_SENSOR1", experimentData.TemperatureUnitSensor1));
            command.Parameters.Add(new SQLiteParameter("@NOTE_SENSOR1", experimentData.NoteSensor1));
            command.Parameters.Add(new SQLiteParameter("@COND_VALUE_SENSOR1", experimentData.CondValueSensor1));
            command.Parameters.Add(new SQLiteParameter("@COND_UNIT_SENSOR1", experimentData.CondUnitSensor1));
            command.Parameters.Add(new SQLiteParameter("@GUID_SENSOR1", experimentData.GuidSensor1));
            // The sensor row must be inserted before the id is read, since LastInsertRowId
            // reflects the most recent insert on the connection.
            await command.ExecuteNonQueryAsync();

            // The row id is read straight after the sensor insert and before any SaveWeldetixData
            // call, because those calls insert more rows and would move LastInsertRowId. The cast
            // to int assumes the id fits in 32 bits.
            var experimentDataId = (int)Connection.SqliteConnection.LastInsertRowId;
            // Child tables store the experiment id as text, so it is converted once and reused for
            // all payloads.
            var experimentId = experimentData.ExperimentId.ToString();

            // The three payloads below all go through the same method, so weldetix, dencytee and
            // glucose rows land in the same two tables under the same SENSOR_NO; null payloads are
            // skipped inside.
            await SaveWeldetixData(experimentData.WeldetixDataSensor1, experimentDataId, experimentId);

            await SaveWeldetixData(experimentData.DencyteeDataSensor1, experimentDataId, experimentId);

            await SaveWeldetixData(experimentData.GlucoseDataSensor1, experimentDataId, experimentId);

            // A null Events collection means no events are written; the sensor and payload rows
            // above are already saved.
            if (experimentData.Events != null)
            {
                foreach (var evt in experimentData.Events)
                {
                    // Only events whose Guid equals GuidSensor1 are linked to this sensor row;
                    // events with any other guid are left out here.
                    if (evt.Guid == experimentData.GuidSensor1)
                    {
                        // Each matching event is stored against the sensor row id, with its time
                        // passed as text produced by ToCultureString.
                        await SaveEvents(experimentDataId, experimentData.ExperimentId.ToString(), evt.EventTime.ToCultureString(), evt.EventName, evt.EventValue);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the experiment data.
        /// </summary>
        /// <param name="command">The prepared insert command.</param>
        /// <param name="experimentData">The experiment data.</param>
        /// <param name="guidTaken">The sensor guid that carries the temperature note.</param>
        public async Task SaveExperimentData(SQLiteCommand command, ExperimentData experimentData, string guidTaken)
        {
            // Like SaveExperimentSensor, this appends parameters to a caller-prepared command and
            // executes it, so the command text must name these placeholders.
            command.Parameters.Add(new SQLiteParameter("@GUID_SENSOR5", experimentData.GuidSensor5));
            command.Parameters.Add(new SQLiteParameter("@NOTE_SENSOR5", experimentData.NoteSensor5));
            // An empty comment is turned into null so the column holds NULL rather than an empty
            // string; for example, "" becomes null while "ok" is stored as is.
            command.Parameters.Add(new SQLiteParameter("@COND_COMMENT_SENSOR5", (string.IsNullOrEmpty(experimentData.CondCommentSensor5) ? null : experimentData.CondCommentSensor5)));
            // The temperature note is written only for the sensor whose guid equals guidTaken; for
            // example, with guidTaken "A" and GuidSensor5 "B" an empty string is stored instead of
            // NoteTemperature.
            var note = string.Empty;
            if (guidTaken == experimentData.GuidSensor5)
                note = experimentData.NoteTemperature;

            command.Parameters.Add(new SQLiteParameter("@NOTE_TEMPERATURE", note));
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Opens the exported file of the experiment.
        /// </summary>
        /// <param name="experimentId">The experiment identifier.</param>
        /// <returns></returns>
        public async Task<bool> OpenExperimentExport(string experimentId)
        {
            // Loading the experiment and starting the process run on a thread pool thread, so the
            // caller's thread is not held while the shell launches the file.
            return await Task.Run(async () =>
            {
                try
                {
                    var experiment = await LoadExperimentById(experimentId);
                    // Process.Start through the shell opens the file or folder with the program associated
                    // with its type.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(experiment.ExportPath) { UseShellExecute = true });
                    return true;
                }
                catch
                {
                    // Any exception gives false, including a null experiment from the lookup,
                    // since reading ExportPath then throws, and a path the shell cannot open.
                    return false;
                }
            });
        }
    }
}
