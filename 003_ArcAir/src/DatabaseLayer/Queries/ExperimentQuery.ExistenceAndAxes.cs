/*
 * Runs the experiment queries against the shared SQLite connection. The public methods count
 * sensor rows, check whether an experiment exists, load the experiment list, and write axis scale
 * bounds back to Experiment or Sensor rows. The private save helpers only bind values onto a
 * command whose text the caller has already set, then execute it. SaveSensor4Data also reads
 * LastInsertRowId right after its insert, so it can attach data series and events to the new row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using ArcAir.Common;
using ArcAir.Models;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        #region Public methods

        /// <summary>
        /// Count records of an experiment by guid and name.
        /// </summary>
        public async Task<int> CheckExistence(string experimentId, string guid, string name)
        {
            // Despite the method's summary, this counts rows in the Sensor table, and only rows
            // where experiment, id and name all match.
            const string sql = "SELECT count(*) FROM Sensor s WHERE s.ExperimentId = @ExperimentId AND s.Id = @Guid AND s.Name = @Name";

            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(new SQLiteParameter("ExperimentId", experimentId));
                command.Parameters.Add(new SQLiteParameter("Guid", guid));
                command.Parameters.Add(new SQLiteParameter("Name", name));

                var result = await command.ExecuteScalarAsync();
                // count(*) always returns one value, 0 when nothing matches. It is converted
                // through its text form rather than unboxed, because unboxing a 64-bit integer
                // straight to int would throw.
                return result == null ? 0 : int.Parse(result.ToString());
            }
        }

        /// <summary>
        /// Get list of all experiments sorted by starting date desc.
        /// </summary>
        public async Task<List<Experiment>> GetExperimentList()
        {
            var list = new List<Experiment>();

            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // Active DESC puts active experiments first. Within each group, the newest
                // StartDate comes first.
                command.CommandText =
                    "SELECT e.Id, e.Name, e.BatchName, e.SamplingTime, e.TemperatureSensor, e.StartDate," +
                                  " e.AutoScale, e.Active, e.ExportPath, e.DataLogin, e.SortOrder, e.ScaleStartX, e.ScaleEndX," +
                                  " e.Comment" +
                    " FROM Experiment e" +
                    " ORDER BY e.Active DESC, e.StartDate DESC";

                // The reader stays open while the nested sensor queries below run on the same
                // connection for each row.
                using (var reader = command.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        var exp = new Experiment
                        {
                            Id = new Guid(reader.GetValue<string>("Id")),
                            Name = reader.GetValue<string>("Name"),
                            BatchName = reader.GetValue<string>("BatchName"),
                            SamplingTime = reader.GetValue<int>("SamplingTime"),
                            TemperatureSensor = reader.GetValue<string>("TemperatureSensor"),
                            StartDate = reader.GetValue<DateTime>("StartDate"),
                            AutoScale = reader.GetValue<bool>("AutoScale"),
                            Active = reader.GetValue<bool>("Active"),
                            ExportPath = reader.GetValue<string>("ExportPath"),
                            DataLogin = reader.GetValue<bool>("DataLogin"),
                            ScaleStartX = reader.GetFloatOrNull("ScaleStartX"),
                            ScaleEndX = reader.GetFloatOrNull("ScaleEndX"),
                            Comment = reader.GetValue<string>("Comment")
                        };

                        // The experiment is added before its sensor data is loaded. The list holds
                        // the same object, so the later assignments still show up in it.
                        list.Add(exp);

                        // The two lookups run one after another for each experiment, so the list
                        // costs two extra queries per row.
                        exp.SensorOrder = await GetSensorOrder(exp.Id);
                        exp.Sensors = await GetSensorsByDevice(exp.Id);
                        // SortOrder is read after the nested queries, from the row the reader is
                        // still positioned on.
                        exp.SortOrder = reader.GetValue<int>("SortOrder");
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Save original axis scale into database.
        /// </summary>
        public async Task SaveOriginalAxisScale(AxisScale[] scales)
        {
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // One command object is reused for every scale; its parameters are cleared on each
                // pass.
                foreach (var scale in scales)
                {
                    // Clearing is needed because only sensor axes add Guid. Without it, values
                    // left from the previous scale would still be on the command, and names would
                    // be added twice.
                    command.Parameters.Clear();
                    // A time axis updates the experiment's own X bounds, so it needs no sensor
                    // Guid.
                    if (scale.IsTimeAxis)
                    {
                        command.CommandText = "UPDATE Experiment SET ScaleStartX = @ScaleStart, ScaleEndX = @ScaleEnd WHERE Id = @ExperimentId";
                    }
                    else
                    {
                        var sensorQuery = string.Empty;
                        // Each sensor axis type writes to its own column pair: PMC1 to Y1, PMC6 to
                        // Y2, COND to Y3. No other type is mapped, so its command text stays
                        // empty.
                        switch (scale.AxisType)
                        {
                            case AxisType.PMC1:
                                sensorQuery = "UPDATE Sensor SET ScaleStartY1 = @ScaleStart, ScaleEndY1 = @ScaleEnd WHERE Id = @Guid AND ExperimentId = @ExperimentId";
                                break;
                            case AxisType.PMC6:
                                sensorQuery = "UPDATE Sensor SET ScaleStartY2 = @ScaleStart, ScaleEndY2 = @ScaleEnd WHERE Id = @Guid AND ExperimentId = @ExperimentId";
                                break;
                            case AxisType.COND:
                                sensorQuery = "UPDATE Sensor SET ScaleStartY3 = @ScaleStart, ScaleEndY3 = @ScaleEnd WHERE Id = @Guid AND ExperimentId = @ExperimentId";
                                break;
                        }

                        command.CommandText = sensorQuery;
                        command.Parameters.Add(new SQLiteParameter("Guid", scale.Guid));
                    }

                    // These three parameters are shared by both branches. The experiment id is
                    // bound as its string form to match the stored Id text.
                    command.Parameters.Add(new SQLiteParameter("ExperimentId", scale.ExperimentId.ToString()));
                    command.Parameters.Add(new SQLiteParameter("ScaleStart", scale.ScaleStart));
                    command.Parameters.Add(new SQLiteParameter("ScaleEnd", scale.ScaleEnd));

                    // Each scale is executed on its own before the command is rebuilt for the next
                    // one.
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        

        /// <summary>
        /// Save data of the fourth sensor with the prepared command.
        /// </summary>
        private async Task SaveSensor4Data(SQLiteCommand command, ExperimentData data)
        {
            #region Parameters
            // The caller's command text must use these parameter names. This method adds them
            // without clearing any already on the command.
            command.Parameters.Add(new SQLiteParameter("Pmc1Value", data.Pmc1ValueSensor4));
            command.Parameters.Add(new SQLiteParameter("Pmc1Unit", data.Pmc1UnitSensor4));
            command.Parameters.Add(new SQLiteParameter("SensorStatus", data.SensorStatusSensor4));
            command.Parameters.Add(new SQLiteParameter("TemperatureValue", data.TemperatureSensor4));
            command.Parameters.Add(new SQLiteParameter("TemperatureUnit", data.TemperatureUnitSensor4));
            command.Parameters.Add(new SQLiteParameter("Note", data.NoteSensor4));
            command.Parameters.Add(new SQLiteParameter("CondValue", data.CondValueSensor4));
            command.Parameters.Add(new SQLiteParameter("CondUnit", data.CondUnitSensor4));
            command.Parameters.Add(new SQLiteParameter("Guid", data.GuidSensor4));
            #endregion

            await command.ExecuteNonQueryAsync();

            // The new row's id must be read right after the insert, before any other insert on
            // this connection changes it. It is then cast to int.
            var experimentDataId = (int)Connection.SqliteConnection.LastInsertRowId;                

            var expId = data.ExperimentId.ToString();
            // All three data series and the events below are linked to the same sensor row through
            // experimentDataId, and they are saved one after another.
            await SaveWeldetixData(data.WeldetixDataSensor4, experimentDataId, expId);
            // All three series go through the same save method and use the same parent row id.
            await SaveWeldetixData(data.DencyteeDataSensor4, experimentDataId, expId);
            await SaveWeldetixData(data.GlucoseDataSensor4, experimentDataId, expId);

            // Events can be null, in which case nothing is saved. Only events whose Guid equals
            // sensor 4's are stored here, with the event time turned into a culture string.
            if (data.Events != null)
            {
                foreach (var evt in data.Events)
                {
                    if (evt.Guid == data.GuidSensor4)
                    {
                        await SaveEvents(experimentDataId, data.ExperimentId.ToString(), evt.EventTime.ToCultureString(), evt.EventName, evt.EventValue);
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether a record with the given guid exists.
        /// </summary>
        public async Task<bool> ExistsAsync(string guid)
        {
            // LIMIT 1 stops after the first match, because only whether a row exists matters.
            const string sql = "SELECT Id FROM Experiment WHERE Id = @Guid LIMIT 1";

            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(new SQLiteParameter("Guid", guid));
                var scalar = await command.ExecuteScalarAsync();
                // ExecuteScalar gives null when no row is returned, so any matching Id yields
                // true.
                return scalar != null;
            }
        }

        /// <summary>
        /// Save notes of the first sensor with the prepared command.
        /// </summary>
        private async Task SaveSensor1Data(SQLiteCommand command, ExperimentData data, string temperatureSensor)
        {
            command.Parameters.Add(new SQLiteParameter("Guid", data.GuidSensor1));
            // Empty notes and comments are bound as NULL instead of an empty string.
            command.Parameters.Add(new SQLiteParameter("Note", string.IsNullOrEmpty(data.NoteSensor1) ? null : data.NoteSensor1));
            command.Parameters.Add(new SQLiteParameter("CondComment", string.IsNullOrEmpty(data.CondCommentSensor1) ? null : data.CondCommentSensor1));

            // The temperature note is kept only when sensor 1 is the experiment's temperature
            // sensor. Otherwise it is bound as an empty string, not NULL. For example, if
            // temperatureSensor equals GuidSensor1, NoteTemperature is passed through.
            var noteTemperature = temperatureSensor == data.GuidSensor1 ? data.NoteTemperature : string.Empty;
            command.Parameters.Add(new SQLiteParameter("NoteTemperature", noteTemperature));

            // Unlike sensor 4, no row id is read afterwards, so nothing is linked to this row
            // here.
            await command.ExecuteNonQueryAsync();
        }

        #endregion
    }
}
