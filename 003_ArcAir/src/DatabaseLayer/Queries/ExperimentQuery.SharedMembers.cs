/*
 * Helpers shared by the ExperimentQuery parts: they write an experiment row's fields and its
 * sensor order, store one sensor slot of a measurement record with its Weldetix, Dencytee and
 * Glucose data and events, read sensors and positions, and build SQL fragments for sampling and
 * paging. Per-sensor values are fetched by reflection from properties named like Pmc1ValueSensor3,
 * so one routine serves every sensor number. Several helpers take a command the caller prepared
 * and either add their parameters to it or replace its text. The caller's text and bindings must
 * therefore match the names bound here. Public members find the experiments attached to a sensor,
 * save the auto-scale flag, read a stored sensor order and open an exported file with the shell.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using ArcAir.Common;
using ArcAir.Models;

namespace ArcAir.DatabaseLayer.Queries
{
    /// <summary>
    /// The members the other parts call and no part holds.
    /// </summary>
    public partial class ExperimentQuery
    {
        /// <summary>
        /// The model's fields on the row SaveExperiment inserted, and its sensors in their order (positions 1, 2, ...).
        /// </summary>
        private async Task StoreExperimentFields(Experiment experiment, int rowId)
        {
            // One command serves the update and every sensor-position insert, and its parameters
            // accumulate, so the @Id bound for the update is also the ExperimentId of each
            // SensorPosition row.
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = "UPDATE Experiment SET Id = @Id, BatchName = @BatchName, SamplingTime = @SamplingTime, " +
                    "TemperatureSensor = @TemperatureSensor, StartDate = @StartDate, AutoScale = @AutoScale, Active = @Active, " +
                    "ExportPath = @ExportPath, SortOrder = @SortOrder, DataLogin = @DataLogin, Comment = @Comment WHERE rowid = @RowId";
                command.Parameters.AddWithValue("@Id", experiment.Id.ToString());
                command.Parameters.AddWithValue("@BatchName", experiment.BatchName);
                command.Parameters.AddWithValue("@SamplingTime", experiment.SamplingTime);
                command.Parameters.AddWithValue("@TemperatureSensor", experiment.TemperatureSensor);
                // StartDate is stored as the text ToCultureString gives, not as a date value.
                command.Parameters.AddWithValue("@StartDate", experiment.StartDate.ToCultureString());
                command.Parameters.AddWithValue("@AutoScale", experiment.AutoScale);
                command.Parameters.AddWithValue("@Active", experiment.Active);
                command.Parameters.AddWithValue("@ExportPath", experiment.ExportPath);
                command.Parameters.AddWithValue("@SortOrder", experiment.SortOrder);
                command.Parameters.AddWithValue("@DataLogin", experiment.DataLogin);
                command.Parameters.AddWithValue("@Comment", experiment.Comment);
                // The row is matched by rowid because this same update is what sets Id.
                command.Parameters.AddWithValue("@RowId", rowId);
                await command.ExecuteNonQueryAsync();

                command.CommandText = "INSERT INTO SensorPosition (ExperimentId, Position, Guid) VALUES (@Id, @Position, @Guid)";
                // An explicit SensorOrder takes precedence and is sorted by Position; without one,
                // the order of the Sensors list is used. Example: SensorOrder entries with
                // positions 5 and 2 yield the guid at 2 first, then the guid at 5.
                var order = experiment.SensorOrder?.OrderBy(p => p.Position).Select(p => p.Guid) ?? experiment.Sensors.Select(s => s.Guid);
                // Stored positions are renumbered from 1 without gaps, whatever Position values
                // the source had, so positions 5 and 2 become 2 and 1.
                var position = 1;
                foreach (var guid in order)
                {
                    command.Parameters.AddWithValue("@Position", position++);
                    command.Parameters.AddWithValue("@Guid", guid);
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// The sensor's value of the record: property name + "Sensor" + number (1 to 6).
        /// </summary>
        private static object SensorValue(ExperimentData data, string name, int sensor)
        {
            // Example: name "Pmc1Value" with sensor 3 reads property Pmc1ValueSensor3; a name with
            // no such property makes GetProperty return null, and the call throws.
            return typeof(ExperimentData).GetProperty(name + "Sensor" + sensor).GetValue(data);
        }

        /// <summary>
        /// Runs the given sensor insert for one sensor of the record (a sensor without measuring point is
        /// skipped), then stores its Weldetix, Dencytee and Glucose data and its events against the new row.
        /// </summary>
        private async Task SaveEventsAndSensorData(ExperimentData experimentData, SQLiteCommand command, int sensor)
        {
            // A slot whose MeasuringPointSensorN is null or empty holds no sensor, so nothing is
            // inserted for it.
            if (string.IsNullOrEmpty((string)SensorValue(experimentData, "MeasuringPoint", sensor)))
                return;

            var experimentId = experimentData.ExperimentId.ToString();
            command.Parameters.AddWithValue("@Timestamp", experimentData.Timestamp);
            command.Parameters.AddWithValue("@ExperimentId", experimentId);
            // Each value is read from the suffixed property, such as GuidSensor2 for sensor 2, but
            // is bound under the plain name, such as @Guid, which the caller's insert text must
            // use.
            foreach (var name in new[] { "MeasuringPoint", "Guid", "Pmc1Name", "Pmc1Value", "Pmc1Unit", "SensorStatus", "Temperature", "TemperatureUnit", "Note", "CondValue", "CondUnit", "CondComment" })
                command.Parameters.AddWithValue("@" + name, SensorValue(experimentData, name, sensor));
            await command.ExecuteNonQueryAsync();

            // The insert runs through the view's trigger, after which last_insert_rowid() no longer names the row.
            command.CommandText = "SELECT max(Id) FROM ExperimentData WHERE ExperimentId = @ExperimentId AND Guid = @Guid";
            // This reuses the @ExperimentId and @Guid already bound; max(Id) is the newest row for
            // this experiment and sensor, which is the one just inserted.
            var rowId = Convert.ToInt32(await command.ExecuteScalarAsync());
            // The cast's type picks the SaveWeldetixData overload, and each kind of data is stored
            // against the new ExperimentData row.
            await SaveWeldetixData((WeldetixData)SensorValue(experimentData, "WeldetixData", sensor), rowId, experimentId);
            await SaveWeldetixData((DencyteeData)SensorValue(experimentData, "DencyteeData", sensor), rowId, experimentId);
            await SaveWeldetixData((GlucoseData)SensorValue(experimentData, "GlucoseData", sensor), rowId, experimentId);

            var guid = (string)SensorValue(experimentData, "Guid", sensor);
            // Only events whose Guid matches this sensor's guid are saved; a null Events list
            // saves none.
            foreach (var evt in experimentData.Events?.Where(e => e.Guid == guid) ?? Enumerable.Empty<Event>())
                await SaveEvents(rowId, experimentId, evt.EventTime.ToCultureString(), evt.EventName, evt.EventValue);
        }

        /// <summary>
        /// Both overloads pass straight to Store, which takes the experiment id before the row id,
        /// the reverse of these parameters.
        /// </summary>
        private Task SaveWeldetixData(DencyteeData dencyteeData, int experimentDataId, string experimentId)
        {
            return Store(dencyteeData, experimentId, experimentDataId);
        }

        private Task SaveWeldetixData(GlucoseData glucoseData, int experimentDataId, string experimentId)
        {
            return Store(glucoseData, experimentId, experimentDataId);
        }

        /// <summary>
        /// The table each sensor's insert names (Schema.sql holds it as a view; then this does nothing).
        /// </summary>
        private string CreateSensorExperimentDataTable(int sensor)
        {
            // Example: sensor 2 gives table Sensor2 with columns MeasuringPointSensor2,
            // GuidSensor2 and so on; IF NOT EXISTS makes a repeated run do nothing.
            return string.Format("CREATE TABLE IF NOT EXISTS Sensor{0} (Id INTEGER PRIMARY KEY AUTOINCREMENT, Timestamp TEXT, ExperimentId TEXT, " +
                "MeasuringPointSensor{0} TEXT, GuidSensor{0} TEXT, Pmc1NameSensor{0} TEXT, Pmc1ValueSensor{0} REAL, Pmc1UnitSensor{0} TEXT, " +
                "SensorStatusSensor{0} TEXT, TemperatureSensor{0} REAL, TemperatureUnitSensor{0} TEXT, NoteSensor{0} TEXT, " +
                "CondValueSensor{0} REAL, CondUnitSensor{0} TEXT, CondCommentSensor{0} TEXT)", sensor);
        }

        private string CreateExperimentDataEventsTable()
        {
            return "CREATE TABLE IF NOT EXISTS Event (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentId TEXT, ExperimentDataId INTEGER, " +
                "EventDatetime TEXT, FieldName TEXT, NewValue REAL)";
        }

        /// <summary>
        /// The caller's query must return the sensor guid as column Id and its measuring point as
        /// column Name.
        /// </summary>
        private async Task<List<Sensor>> ReadSensor(SQLiteCommand command)
        {
            var sensors = new List<Sensor>();
            using (var reader = (SQLiteDataReader)await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                    sensors.Add(new Sensor { Guid = reader.GetStringOrNull("Id"), MeasuringPoint = reader.GetStringOrNull("Name") });
            }

            return sensors;
        }

        /// <summary>
        /// The caller's query must return columns Index (the position) and Id (the guid).
        /// </summary>
        private async Task<List<SensorPosition>> ReadSensorPosition(SQLiteCommand command)
        {
            var positions = new List<SensorPosition>();
            using (var reader = (SQLiteDataReader)await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                    positions.Add(new SensorPosition { Position = reader.GetValue<int>("Index"), Guid = reader.GetStringOrNull("Id") });
            }

            return positions;
        }

        /// <summary>
        /// The data query with every @IntervalStep-th row of it (the caller binds @IntervalStep).
        /// </summary>
        private string LoadExperimentData(string query, int intervalStep)
        {
            // Example: with @IntervalStep bound to 3, rows numbered 1, 4, 7 and so on are kept, so
            // the first row always survives; a step of 1 keeps all rows, and a step of 0 makes
            // SQLite's modulo NULL, so no row is returned.
            return $"SELECT * FROM (SELECT *, ROW_NUMBER() OVER () AS RowNumber FROM ({query})) WHERE (RowNumber - 1) % @IntervalStep = 0";
        }

        public async Task<List<SensorPosition>> GetSensorOrder(Guid experimentId)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // The query aliases Position as IsOnPredektion, which is why the reader asks for
                // that column name.
                command.CommandText = SensorQueryConsts.GetSensorPositionsByDevice;
                command.Parameters.AddWithValue("@deviceId", experimentId.ToString());
                using (var reader = command.ExecuteReader())
                {
                    var positions = new List<SensorPosition>();
                    while (await reader.ReadAsync())
                        positions.Add(new SensorPosition { Position = reader.GetValue<int>("IsOnPredektion"), Guid = reader.GetStringOrNull("Guid") });
                    return positions;
                }
            }
        }

        /// <summary>
        /// Binds one sensor's measuring point, guid and note on the shared [Sensor] insert and runs it.
        /// </summary>
        private static async Task StoreSensor(ExperimentData experimentData, SQLiteCommand sqlCommand, int sensor)
        {
            // Unlike SaveEventsAndSensorData, these parameter names carry the sensor suffix, such
            // as @GuidSensor4, so bindings for several sensors can sit on one shared insert;
            // bindings from earlier calls stay on the command.
            foreach (var name in new[] { "MeasuringPoint", "Guid", "Note" })
                sqlCommand.Parameters.AddWithValue("@" + name + "Sensor" + sensor, SensorValue(experimentData, name, sensor));
            await sqlCommand.ExecuteNonQueryAsync();
        }

        private static async Task<bool> DoesExperimentDataContainAny(SQLiteCommand command, string experimentId)
        {
            // This overwrites the caller's command text, so the caller must set its own text again
            // before it reuses the command.
            command.CommandText = "SELECT count(*) FROM ExperimentData WHERE ExperimentId = @ExperimentId";
            command.Parameters.AddWithValue("@ExperimentId", experimentId);
            return Convert.ToInt32(await command.ExecuteScalarAsync()) > 0;
        }

        /// <summary>
        /// The page of rows: at most MaxNumberOfDataPoints after RecordToSkipFrom.
        /// </summary>
        private static string GetExperimentInterval()
        {
            // Example: @MaxNumberOfDataPoints 100 with @RecordToSkipFrom 200 returns rows 201 to
            // 300 of the ordered result.
            return "LIMIT @MaxNumberOfDataPoints OFFSET @RecordToSkipFrom";
        }

        /// <summary>
        /// Runs the prepared event update for one sensor of the record, by its guid.
        /// </summary>
        private static async Task UpdateSensorEvents(ExperimentData experimentData, SQLiteCommand command, int sensor)
        {
            // Only @Guid is bound here; the caller supplies the update text and its other
            // parameters.
            command.Parameters.AddWithValue("@Guid", SensorValue(experimentData, "Guid", sensor));
            await command.ExecuteNonQueryAsync();
        }

        public async Task<List<Experiment>> GetAttachedExperiments(string guid)
        {
            var ids = new List<string>();
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = "SELECT DISTINCT ExperimentId FROM SensorPosition WHERE Guid = @Guid";
                command.Parameters.AddWithValue("@Guid", guid);
                // All ids are read, and the reader disposed, before any experiment is loaded.
                using (var reader = command.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                        ids.Add(reader.GetString(0));
                }
            }

            var experiments = new List<Experiment>();
            // LoadExperimentById runs once per distinct experiment, in turn; DISTINCT keeps an
            // experiment that lists the sensor twice from appearing twice.
            foreach (var id in ids)
                experiments.Add(await LoadExperimentById(id));
            return experiments;
        }

        public async Task<bool> SensorHasAttachedExperiment(string guid)
        {
            // Every attached experiment is loaded in full just to test whether there is at least
            // one.
            return (await GetAttachedExperiments(guid)).Count > 0;
        }

        public async Task SaveAutoScale(string experimentId, bool autoScale)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // This matches on the Id text column, unlike StoreExperimentFields, which matches
                // on rowid.
                command.CommandText = "UPDATE Experiment SET AutoScale = @AutoScale WHERE Id = @Id";
                command.Parameters.AddWithValue("@AutoScale", autoScale);
                command.Parameters.AddWithValue("@Id", experimentId);
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Opens the file with the program the shell associates with it; false when that fails.
        /// </summary>
        public async Task<bool> OpenExportedFile(string fullFileName)
        {
            // Task.Run keeps the shell launch off the caller's thread.
            return await Task.Run(() =>
            {
                try
                {
                    // UseShellExecute makes a document path open in its associated program instead
                    // of being started as an executable.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(fullFileName) { UseShellExecute = true });
                    return true;
                }
                catch
                {
                    // Any failure, such as a missing file or no associated program, becomes false
                    // instead of an exception.
                    return false;
                }
            });
        }
    }
}
