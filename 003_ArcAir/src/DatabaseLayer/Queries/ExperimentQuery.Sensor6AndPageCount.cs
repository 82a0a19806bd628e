/*
 * Writes and removes experiment records in a SQLite database through the connection held in
 * this.Connection, and counts the pages an experiment's data fills. Each SQL text and parameter
 * name comes from EncryptedStringAttribute.Decode. SaveExperiment writes the experiment row first
 * and then one row per sensor position, reusing one command and clearing its parameters between
 * statements. SaveSensor6Data runs a statement whose text the caller has already set, then uses
 * the new row id to save the dependent sensor data and events.
 */
namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        public async System.Threading.Tasks.Task DeleteExperiment(string experimentId)
        {
            // The single parameter added next stays bound for all eight statements, because only
            // CommandText changes and the parameter collection is never cleared. The statements
            // run one after another, each awaited before the next starts.
            using (System.Data.SQLite.SQLiteCommand command = this.Connection.SqliteConnection.CreateCommand())
            {
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748723795), experimentId));
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748703915);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748703853);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748703775);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748704218);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748704136);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748704073);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748707579);
                await command.ExecuteNonQueryAsync();
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748707508);
                await command.ExecuteNonQueryAsync();
            }
        }
        
        /// <summary>
        /// The caller owns the command and must set its CommandText before the call. This method
        /// only adds the nine sensor 6 values and runs the statement.
        /// </summary>
        private async System.Threading.Tasks.Task SaveSensor6Data(System.Data.SQLite.SQLiteCommand command, ArcAir.Models.ExperimentData data)
        {
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748706593), data.Pmc1ValueSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748706584), data.Pmc1UnitSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748706568), data.SensorStatusSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748706044), data.TemperatureSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748706004), data.TemperatureUnitSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748725218), data.NoteSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748705989), data.CondValueSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748705977), data.CondUnitSensor6));
            command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748729164), data.GuidSensor6));
            await command.ExecuteNonQueryAsync();
            // The id of the row just inserted is read from the connection and narrowed to int. It
            // links the sensor data and events saved below to that row, so the reads must follow
            // the insert with no other insert in between on this connection.
            int rowId = (int)this.Connection.SqliteConnection.LastInsertRowId;
            string experimentId = data.ExperimentId.ToString();
            await this.SaveSensorData(data.WeldetixDataSensor6, rowId, experimentId);
            await this.SaveSensorData(data.DencyteeDataSensor6, rowId, experimentId);
            await this.SaveSensorData(data.GlucoseDataSensor6, rowId, experimentId);
            // When Events is null, the three sensor data sets are already saved and only the event
            // step is skipped.
            if (data.Events == null)
            {
                return;
            }
            foreach (ArcAir.Models.Event @event in data.Events)
            {
                // Only events whose Guid equals GuidSensor6 belong to this sensor. Any other event
                // is left for the matching sensor's save.
                if (@event.Guid != data.GuidSensor6)
                {
                    continue;
                }
                await this.SaveEvents(new int?(rowId), data.ExperimentId.ToString(), ArcAir.Common.DataTimeExtension.ToCultureString(@event.EventTime), @event.EventName, @event.EventValue);
            }
        }
        
        public async System.Threading.Tasks.Task<bool> SaveExperiment(ArcAir.Models.Experiment experiment)
        {
            using (System.Data.SQLite.SQLiteCommand command = this.Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748702326);
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748722204), experiment.Id.ToString()));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748716468), experiment.Name));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748702542), experiment.BatchName));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748702525), experiment.SamplingTime));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748702481), experiment.TemperatureSensor));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748702480), experiment.StartDate));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748703654), experiment.AutoScale));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748701951), experiment.Active));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748701929), experiment.ExportPath));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748701919), experiment.SortOrder));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748701902), experiment.DataLogin));
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748725218), experiment.Comment));
                int affectedRows = await command.ExecuteNonQueryAsync();
                // Parameters are cleared so the position statements below start from an empty set,
                // not on top of the twelve experiment values.
                command.Parameters.Clear();
                // Positions are sorted by SensorPositionNr and then renumbered from 1 with no
                // gaps. For example, numbers 3, 7 and 5 are stored in the order 3, 5, 7 as
                // positions 1, 2 and 3. An empty SensorOrder writes no position rows, and a null
                // one makes OrderBy throw.
                System.Collections.Generic.IEnumerable<ArcAir.Models.SensorPosition> orderedPositions = System.Linq.Enumerable.OrderBy<ArcAir.Models.SensorPosition, int>(experiment.SensorOrder, (ArcAir.Models.SensorPosition f) => f.SensorPositionNr);
                int position = 0;
                foreach (ArcAir.Models.SensorPosition current in orderedPositions)
                {
                    position = position + 1;
                    command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748701885);
                    command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748723795), experiment.Id.ToString()));
                    command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748701759), position));
                    command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748722741), current.Guid));
                    await command.ExecuteNonQueryAsync();
                    // Clearing after each row keeps every iteration to exactly three parameters.
                    command.Parameters.Clear();
                }
                // Success reflects only the experiment statement. The counts from the position
                // rows are ignored.
                return affectedRows > 0;
            }
        }
        
        public async System.Threading.Tasks.Task<int> GetPageCount(string experimentId, int firstPageSize, int pageSize)
        {
            using (System.Data.SQLite.SQLiteCommand command = this.Connection.SqliteConnection.CreateCommand())
            {
                command.CommandText = ArcAir.EncryptedStringAttribute.Decode(-748707105);
                command.Parameters.Add(new System.Data.SQLite.SQLiteParameter(ArcAir.EncryptedStringAttribute.Decode(-748723795), experimentId));
                object item = await command.ExecuteScalarAsync();
                // A DBNull scalar counts as zero rows. Convert.ToInt32 also turns a null result
                // into zero.
                int count = (item != System.DBNull.Value) ? System.Convert.ToInt32(item) : 0;
                // Any count up to the first page's size, including zero, gives a single page.
                if (count <= firstPageSize)
                {
                    return 1;
                }
                // Rows beyond the first page fill pages of pageSize, rounded up, plus one for the
                // first page. For example, count 25, firstPageSize 10 and pageSize 10 give
                // ceiling(15 / 10) = 2, plus 1, so 3 pages.
                return (int)System.Math.Ceiling((double)(count - firstPageSize) / (double)pageSize) + 1;
            }
        }
    }
}
