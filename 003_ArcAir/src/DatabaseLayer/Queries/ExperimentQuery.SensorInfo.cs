/*
 * Reads and writes experiment and sensor rows through the shared SQLite connection held by
 * Connection, binding named parameters to SQL text taken from SensorQueryConsts or
 * ExperimentQueryConsts. The read methods open their own command and map each result row into
 * model objects. The update methods that receive a command never set its CommandText, so the
 * caller must prepare the SQL before passing it in with the ExperimentData to bind.
 * UpdateDataSensorInfo goes on to save related datasets and events, linking them to the row it
 * just wrote through the connection's last inserted row id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using ArcAir.Common;
using ArcAir.Models;
using ArcAir.Models.Experiments;
using Event = ArcAir.Models.Event;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        /// <summary>
        /// Returns one Sensor per row the device query yields, or an empty list when the device has
        /// none; the device is matched by the Guid's string form.
        /// </summary>
        public async Task<List<Sensor>> GetSensorsByDevice(Guid deviceId)
        {
            var result = new List<Sensor>();
            using var command = Connection.SqliteConnection.CreateCommand();

            command.CommandText = SensorQueryConsts.SensorsByDeviceId;
            command.Parameters.Add(new SQLiteParameter("@deviceId", deviceId.ToString()));

            using var reader = command.ExecuteReader();

            // Each row fills both the flat Sensor fields and a nested AxisOptions, so the chart
            // limits come from the same row as the sensor and need no second query.
            while (await reader.ReadAsync())
                result.Add(new Sensor()
                {
                    Guid = reader.GetStringOrNull("Guid"),
                    SensorId = reader.GetStringOrNull("SensorId"),
                    MeasuringPoint = reader.GetStringOrNull("MeasuringPoint"),
                    
                    Pmc1Name = reader.GetStringOrNull("Pmc1Name"),
                    Pmc1Value = reader.GetFloatOrNull("Pmc1Value"),
                    Pmc1Min = reader.GetFloatOrNull("Pmc1Min"),
                    Pmc1Max = reader.GetFloatOrNull("Pmc1Max"),
                    Pmc1Unit = reader.GetStringOrNull("Pmc1Unit"),
                    PmcStatus = reader.GetValue<int>("PmcStatus"),
                    Pmc6Value = reader.GetFloatOrNull("Pmc6Value"),
                    Pmc6Min = reader.GetFloatOrNull("Pmc6Min"),
                    Pmc6Max = reader.GetFloatOrNull("Pmc6Max"),
                    Pmc6Unit = reader.GetValue<string>("Pmc6Unit"),
                    CondMin = reader.GetFloatOrNull("CondMin"),
                    CondMax = reader.GetFloatOrNull("CondMax"),
                    CondUnit = reader.GetValue<string>("CondUnit"),
                    Pmc1ExperimentMin = reader.GetFloatOrNull("Pmc1ExperimentMin"),
                    Pmc1ExperimentMax = reader.GetFloatOrNull("Pmc1ExperimentMax"),
                    Pmc6ExperimentMin = reader.GetFloatOrNull("Pmc6ExperimentMin"),
                    Pmc6ExperimentMax = reader.GetFloatOrNull("Pmc6ExperimentMax"),
                    IsVCDSUWave = reader.GetValue<bool>("IsVCDSUWave"),
                    AxisOptions = new AxisOptions()
                    {
                        Pmc1MinValueY = reader.GetFloatOrNull("Pmc1MinValueY"),
                        Pmc1MaxValueY = reader.GetFloatOrNull("Pmc1MaxValueY"),
                        Pmc6MinValueY = reader.GetFloatOrNull("Pmc6MinValueY"),
                        Pmc6MaxValueY = reader.GetFloatOrNull("Pmc6MaxValueY"),
                        Pmc1ScaleStartY = reader.GetFloatOrNull("Pmc1ScaleStartY"),
                        Pmc1ScaleEndY = reader.GetFloatOrNull("Pmc1ScaleEndY"),
                        Pmc6ScaleStartY = reader.GetFloatOrNull("Pmc6ScaleStartY"),
                        Pmc6ScaleEndY = reader.GetFloatOrNull("Pmc6ScaleEndY"),
                        CondMinValueY = reader.GetFloatOrNull("CondMinValueY"),
                        CondMaxValueY = reader.GetFloatOrNull("CondMaxValueY"),
                        CondScaleStartY = reader.GetFloatOrNull("CondScaleStartY"),
                        CondScaleEndY = reader.GetFloatOrNull("CondScaleEndY")
                    }
                });

            return result;
        }

        public async Task<bool> ExistsByGuid(SQLiteCommand command, string guid)
        {
            command.CommandText = ExperimentQueryConsts.ExistsByGuid;
            command.Parameters.Add(new SQLiteParameter("@guid", guid));

            var result = await command.ExecuteScalarAsync();
            // The scalar is parsed from its text form, so an integer of any width is accepted; for
            // example a scalar of 0 gives false and 3 gives true.
            return int.Parse(result.ToString()) > 0;
        }

        /// <summary>
        /// Binds the sensor-3 fields of data to the @...Sensor5 parameter names and runs the
        /// caller's command, whose CommandText must already be set.
        /// </summary>
        public async Task UpdateFinishSensorInfo(SQLiteCommand command, ExperimentData data, string guid)
        {
            command.Parameters.Add(new SQLiteParameter("@guidSensor5", data.GuidSensor3));
            command.Parameters.Add(new SQLiteParameter("@noteSensor5", data.NoteSensor3));
            // An empty comment is turned into null, so the column receives NULL rather than an
            // empty string.
            command.Parameters.Add(new SQLiteParameter("@condCommentSensor5", string.IsNullOrEmpty(data.CondCommentSensor3) ? null : data.CondCommentSensor3));
            // The temperature note is written only when guid equals GuidSensor3; for any other
            // guid an empty string is bound instead.
            command.Parameters.Add(new SQLiteParameter("@noteTemperature", guid == data.GuidSensor3 ? data.NoteTemperature : string.Empty));
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Follows the same pattern as UpdateFinishSensorInfo but with the sensor-2 fields, so the
        /// caller again supplies a command whose SQL is already set.
        /// </summary>
        public async Task UpdateStartSensorInfo(SQLiteCommand command, ExperimentData data, string guid)
        {
            command.Parameters.Add(new SQLiteParameter("@guidSensor2", data.GuidSensor2));
            command.Parameters.Add(new SQLiteParameter("@noteSensor2", data.NoteSensor2));
            command.Parameters.Add(new SQLiteParameter("@condCommentSensor2", string.IsNullOrEmpty(data.CondCommentSensor2) ? null : data.CondCommentSensor2));
            // The temperature note goes only with the row whose guid equals GuidSensor2; otherwise
            // an empty string is bound.
            command.Parameters.Add(new SQLiteParameter("@noteTemperature", guid == data.GuidSensor2 ? data.NoteTemperature : string.Empty));
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Binds the sensor-5 readings to the caller's prepared command and executes it, then saves
        /// three datasets and the matching events against the row id that results.
        /// </summary>
        public async Task UpdateDataSensorInfo(SQLiteCommand command, ExperimentData data)
        {
            command.Parameters.Add(new SQLiteParameter("@pmc1SensorInfo5", data.Pmc1ValueSensor5));
            command.Parameters.Add(new SQLiteParameter("@pmc1SensorInfoUnit5", data.Pmc1UnitSensor5));
            command.Parameters.Add(new SQLiteParameter("@sensorStatus5", data.SensorStatusSensor5));
            command.Parameters.Add(new SQLiteParameter("@temperature5", data.TemperatureSensor5));
            command.Parameters.Add(new SQLiteParameter("@temperatureUnit5", data.TemperatureUnitSensor5));
            command.Parameters.Add(new SQLiteParameter("@noteSensor5", data.NoteSensor5));
            command.Parameters.Add(new SQLiteParameter("@condSensorInfo5", data.CondValueSensor5));
            command.Parameters.Add(new SQLiteParameter("@condSensorInfoUnit5", data.CondUnitSensor5));
            command.Parameters.Add(new SQLiteParameter("@guidSensor5", data.GuidSensor5));

            await command.ExecuteNonQueryAsync();

            // LastInsertRowId belongs to the whole connection, so it is read right after the
            // execute and before the later saves, which could otherwise change the value it
            // reports.
            var experimentDataId = (int)Connection.SqliteConnection.LastInsertRowId;

            // The experiment id's string form is computed once here and reused by the three
            // dataset saves.
            var experimentId = data.ExperimentId.ToString();

            // The Weldetix, Dencytee and Glucose datasets all go through SaveWeldetixData with the
            // same row id and experiment id.
            await SaveWeldetixData(data.WeldetixDataSensor5, experimentDataId, experimentId);
            await SaveWeldetixData(data.DencyteeDataSensor5, experimentDataId, experimentId);
            await SaveWeldetixData(data.GlucoseDataSensor5, experimentDataId, experimentId);

            // A null Events list skips event saving entirely, and no exception is raised.
            if (data.Events != null)
            {
                foreach (var singleEvent in data.Events)
                {
                    // Only events whose Guid equals GuidSensor5 are stored; events for other
                    // sensors in the same list are passed over.
                    if (singleEvent.Guid != data.GuidSensor5) continue;
                    // The event time is passed as text produced by ToCultureString, along with the
                    // event's name and value.
                    await SaveEvents(experimentDataId, data.ExperimentId.ToString(), singleEvent.EventTime.ToCultureString(), singleEvent.EventName, singleEvent.EventValue);
                }
            }
        }

        /// <summary>
        /// Binds the key and the wave status, then hands the open reader to ReadExtraData, which
        /// builds the returned list.
        /// </summary>
        public async Task<List<ExperimentStartExtraData>> GetExperimentStartExtraData(string key, string weldetixWaveStatus)
        {
            using var command = Connection.SqliteConnection.CreateCommand();

            command.CommandText = ExperimentQueryConsts.GetExperimentStartExtraData;
            command.Parameters.Add(new SQLiteParameter("@key", key));
            command.Parameters.Add(new SQLiteParameter("@weldetixWaveStatus", weldetixWaveStatus));

            // The reader is not disposed here; ReadExtraData receives it and is
            // left to read and release it.
            var reader = command.ExecuteReader();
            return await ReadExtraData(reader);
        }

        /// <summary>
        /// Writes the model's experiment id, guid and IsVCDSUWave flag with the SaveWeldetixWave
        /// statement on a command of its own.
        /// </summary>
        public async Task SaveWeldetixWave(WeldetixSuWaveModel model)
        {
            using var command = Connection.SqliteConnection.CreateCommand();

            command.CommandText = ExperimentQueryConsts.SaveWeldetixWave;
            command.Parameters.Add(new SQLiteParameter("@experimentId", model.ExperimentId));
            command.Parameters.Add(new SQLiteParameter("@guid", model.Guid));
            command.Parameters.Add(new SQLiteParameter("@IsVCDSUWave", model.IsVCDSUWave));
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Returns the affected-row count reported by ExecuteNonQueryAsync, not a row id, so a
        /// result of 0 means the statement changed nothing.
        /// </summary>
        public async Task<int> SaveExistedExperiment(int? experimentId, string guid, string touchscreenDataSensor4, string touchscreenDataSensor6, double purgeTime)
        {
            using var command = Connection.SqliteConnection.CreateCommand();

            command.CommandText = ExperimentQueryConsts.SaveExistedExperiment;
            command.Parameters.Add(new SQLiteParameter("@detectionExperimentId", experimentId));
            command.Parameters.Add(new SQLiteParameter("@guid", guid));
            command.Parameters.Add(new SQLiteParameter("@touchscreenDataSensor4", touchscreenDataSensor4));
            command.Parameters.Add(new SQLiteParameter("@touchscreenDataSensor6", touchscreenDataSensor6));
            command.Parameters.Add(new SQLiteParameter("@purgeTime", purgeTime));
            return await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Maps each row to a SensorPosition, taking Position as an int from the IsOnPredektion
        /// column; a device with no rows yields an empty list.
        /// </summary>
        public async Task<List<SensorPosition>> GetSensorPositionsByDevice(Guid deviceId)
        {
            var result = new List<SensorPosition>();
            using var command = Connection.SqliteConnection.CreateCommand();

            command.CommandText = SensorQueryConsts.GetSensorPositionsByDevice;
            command.Parameters.Add(new SQLiteParameter("@deviceId", deviceId.ToString()));

            using var reader = command.ExecuteReader();

            while (await reader.ReadAsync())
            {
                var position = new SensorPosition()
                {
                    Position = reader.GetValue<int>("IsOnPredektion"),
                    Guid = reader.GetValue<string>("Guid")
                };

                result.Add(position);
            }

            return result;
        }
    }
}
