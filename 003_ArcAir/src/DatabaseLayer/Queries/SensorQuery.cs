/*
 * Deletes sensor rows from SQLite by measuring point, running the synchronous command inside
 * Task.Run so the caller can await it.
 */
using System;
using System.Threading.Tasks;
using System.Data.SQLite;

namespace ArcAir.DatabaseLayer.Queries
{
    public class SensorQuery
    {
        public DatabaseConnection Connection { get; set; }

        public SensorQuery(DatabaseConnection connection)
        {
            this.Connection = connection;
        }

        public async Task DeleteSensor(string measuringPoint)
        {
            await Task.Run(() =>
            {
                using (var sqliteCmd = Connection.SqliteConnection.CreateCommand())
                {
                    // The measuring point is bound as a parameter instead of being spliced into
                    // the SQL text; every row with that exact value is removed, and no match is
                    // not an error because the affected-row count is ignored.
                    sqliteCmd.Parameters.Add(new SQLiteParameter("@measuringPoint", measuringPoint));
                    sqliteCmd.CommandText = $"DELETE FROM sensors WHERE measuringPoint = @measuringPoint";
                    sqliteCmd.ExecuteNonQuery();
                }
            });
        }
    }
}
