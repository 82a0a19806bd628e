/*
 * Reads link sensors and their instruments from a SQLite database as JSON, and writes a JSON array
 * of sensor records back in one transaction. Reads go through DataAccessWrapperAsync, which holds
 * the connection lock for the whole query, returns a default when the connection is not open, and
 * logs and rethrows failures. LoadSensorsDataAsync runs one sensor query and, for each sensor row,
 * a second query for that sensor's instruments, nesting them under "instrument". SaveSensorsAsync
 * takes the same lock itself and writes a measurement, the sensor and its instruments for each
 * element. Both directions share ourSettings for date text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Arc.Common.Interfaces;
using ArcAir.Logging;

namespace ArcAir.DatabaseLayer.DatabaseAccess
{
	internal class DeviceDataAccess
	{
		/// <summary>
		/// Logging adapter for this specific class.
		/// </summary>
		private readonly ILoggingAdapter loggingAdapter;

		private readonly DatabaseConnection databaseConnection;

		/// <summary>
		/// Shared by loading and saving. Written dates carry their offset. Parsed dates without an
		/// offset are taken as local, and all parsed dates are shifted to UTC, so a value read as
		/// 12:00+02:00 becomes 10:00 UTC.
		/// </summary>
		private readonly JsonSerializerSettings ourSettings = new JsonSerializerSettings()
		{
			Converters = new List<JsonConverter>()
			{
				new IsoDateTimeConverter()
				{
					DateTimeStyles = DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal,
					DateTimeFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFFzzz"
				}
			}
		};

		public DeviceDataAccess(DatabaseConnection connection)
		{
			loggingAdapter = LoggingFactory.Instance.GetLoggingAdapter(this.GetType());
			this.databaseConnection = connection;
		}

		public async Task<string> LoadSensorsAsync()
		{
			// The default is null, so callers get null instead of JSON when the connection is
			// closed.
			return await DataAccessWrapperAsync<string>(LoadSensorsDataAsync, null);
		}

		private async Task<string> LoadSensorsDataAsync()
		{
			string sql = "SELECT link_sensor_serial_number FROM link_sensor";

			List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
			// The lock taken by the wrapper covers this whole method, so one call runs one sensor
			// query plus one instrument query per sensor row.
			using (SQLiteCommand command = new SQLiteCommand(sql, this.databaseConnection.SqliteConnection))
			{
				using (DbDataReader reader = await command.ExecuteReaderAsync())
				{
					while(await reader.ReadAsync())
					{
						Dictionary<string, object> row = CreateReaderRow(reader);
						string linkSensor = row["link_sensor_serial_number"] as string;
						List<Dictionary<string, object>> instruments = await LoadInstrumentsAsync(linkSensor);
						// The key name matches the one SaveSensorsAsync reads when it walks each
						// sensor's instruments.
						row.Add("instrument", instruments);
						data.Add(row);
					}
				}

				return Newtonsoft.Json.JsonConvert.SerializeObject(data, ourSettings);
			}
		}

		private async Task<List<Dictionary<string, object>>> LoadInstrumentsAsync(string linkSensor)
		{
			// The join returns both tables' columns, so link_sensor_serial_number appears twice in
			// each result row.
			string sql = "SELECT * FROM instrument INNER JOIN link_sensor ON link_sensor.link_sensor_serial_number=instrument.link_sensor_serial_number WHERE link_sensor.link_sensor_serial_number=@link_sensor";

			List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
			using (SQLiteCommand command = new SQLiteCommand(sql, this.databaseConnection.SqliteConnection))
			{
				command.Parameters.Add(new SQLiteParameter("@link_sensor", linkSensor));
				using (DbDataReader reader = await command.ExecuteReaderAsync())
				{
					while (await reader.ReadAsync())
					{
						Dictionary<string, object> row = CreateReaderRow(reader);
						data.Add(row);
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Builds one row from the reader's current position, mapping each column name to its
		/// value; SQL NULL comes back as DBNull.Value.
		/// </summary>
		private Dictionary<string, object> CreateReaderRow(DbDataReader reader)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			for (int i = 0; i < reader.FieldCount; i++)
			{
				// Indexer assignment instead of Add lets repeated column names, as in the
				// instrument join, keep the last value instead of throwing.
				row[reader.GetName(i)] = reader.GetValue(i);
			}

			return row;
		}

		public async Task<bool> SaveSensorsAsync(string sensors)
		{
			// The lock is taken inside the task, and this method does not go through
			// DataAccessWrapperAsync, so it neither checks the connection state nor logs errors.
			return await Task.Run(async () =>
			{
				// Each array element must carry the measurement fields, link_sensor_serial_number
				// and an "instrument" array, because one element feeds all three inserts.
				JArray sensorlist = JsonConvert.DeserializeObject(sensors, ourSettings) as JArray;
				using var gate = this.databaseConnection.Lock();
				using (SQLiteTransaction transaction = this.databaseConnection.SqliteConnection.BeginTransaction())
				{
					try
					{
						foreach (JToken sens in sensorlist)
						{
							// Within each element the measurement is written first, then the
							// sensor, then each of its instruments, all on the same transaction.
							await AddMeasurementAsync(sens, transaction);
							await AddSensorAsync(sens, transaction);

							JArray instruments = sens["instrument"].Value<JArray>();
							foreach (JToken inst in instruments)
							{
								await AddInstrumentAsync(inst, sens, transaction);
							}
						}

						// Commit happens only after every element is written, so the batch is
						// stored entirely or not at all.
						transaction.Commit();
					}
					catch (Exception)
					{
						// Any failure rolls back the whole batch and rethrows, so true is returned
						// only after a successful commit.
						transaction.Rollback();
						throw;
					}
				}

				return true;
			});
		}

		private async Task AddSensorAsync(JToken sensor, SQLiteTransaction transaction)
		{
			var sql = "IF NOT EXISTS (SELECT * FROM link_sensor WHERE link_sensor_serial_number=@link_sensor) BEGIN INSERT INTO link_sensor(link_sensor_serial_number) VALUES (@link_sensor) END";
			using (SQLiteCommand command = new SQLiteCommand(sql, this.databaseConnection.SqliteConnection, transaction))
			{
				command.Parameters.Add(new SQLiteParameter("@link_sensor", sensor["link_sensor_serial_number"].Value<string>()));
				await command.ExecuteNonQueryAsync();
			}
		}

		private async Task AddInstrumentAsync(JToken instrument, JToken sensor, SQLiteTransaction transaction)
		{
			var sql = "IF NOT EXISTS (SELECT * FROM instrument WHERE link_sensor_serial_number=@link_sensor AND instrument_index=@instrument_index) BEGIN INSERT INTO instrument (link_sensor_serial_number,instrument_index,unique_installation_id,unit,offset,gain,airflow_unit) VALUES (@link_sensor, @instrument_index, @unique_installation_id, @unit, @offset, @gain, @airflow_unit) END";
			using (SQLiteCommand command = new SQLiteCommand(sql, this.databaseConnection.SqliteConnection, transaction))
			{
				command.Parameters.Add(new SQLiteParameter("@link_sensor", sensor["link_sensor_serial_number"].Value<string>()));
				command.Parameters.Add(new SQLiteParameter("@instrument_index", instrument["instrument_index"].Value<int>()));
				// Only this field uses a null-conditional access, so a missing
				// unique_installation_id binds as null.
				command.Parameters.Add(new SQLiteParameter("@unique_installation_id", instrument["unique_installation_id"]?.Value<string>()));
				command.Parameters.Add(new SQLiteParameter("@unit", instrument["unit"].Value<float>()));
				command.Parameters.Add(new SQLiteParameter("@offset", instrument["offset"].Value<float>()));
				command.Parameters.Add(new SQLiteParameter("@gain", instrument["gain"].Value<float>()));
				command.Parameters.Add(new SQLiteParameter("@airflow_unit", instrument["airflow_unit"].Value<string>()));

				await command.ExecuteNonQueryAsync();
			}
		}

		private async Task AddMeasurementAsync(JToken measurement, SQLiteTransaction transaction)
		{
			var sql = "IF NOT EXISTS (SELECT * FROM measurement WHERE measurement_time=@measurement_time AND link_sensor_serial_number=@link_sensor AND instrument_index=@instrument_index AND measurement_unit=@measurement_unit) BEGIN INSERT INTO measurement (measurement_time,link_sensor_serial_number,instrument_index,measurement_value,measurement_unit,measurement_speed,pitot_constant,dpt_offset) VALUES (@measurement_time, @link_sensor, @instrument_index, @measurement_value, @measurement_unit, @measurement_speed, @pitot_constant,@dpt_offset) END";
			using (SQLiteCommand command = new SQLiteCommand(sql, this.databaseConnection.SqliteConnection, transaction))
			{
				command.Parameters.Add(new SQLiteParameter("@link_sensor", measurement["link_sensor_serial_number"].Value<string>()));
				// The time is stored as text using the same pattern as ourSettings. The zzz part
				// takes its offset from the DateTime's kind.
				command.Parameters.Add(new SQLiteParameter("@measurement_time", measurement["measurement_time"].Value<DateTime>().ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz")));
				command.Parameters.Add(new SQLiteParameter("@measurement_value", measurement["measurement_value"].Value<string>()));
				command.Parameters.Add(new SQLiteParameter("@measurement_unit", measurement["measurement_unit"].Value<string>()));
				command.Parameters.Add(new SQLiteParameter("@instrument_index", measurement["instrument_index"].Value<int>()));
				command.Parameters.Add(new SQLiteParameter("@measurement_speed", measurement["measurement_speed"].Value<string>()));
				command.Parameters.Add(new SQLiteParameter("@pitot_constant", measurement["pitot_constant"].Value<int>()));
				command.Parameters.Add(new SQLiteParameter("@dpt_offset", measurement["dpt_offset"].Value<string>()));

				await command.ExecuteNonQueryAsync();
			}
		}

		/// <summary>
		/// Execute a possible race-condition-risk database query
		/// </summary>
		private async Task<TResult> DataAccessWrapperAsync<TResult>(Func<Task<TResult>> dataQueryingAction, TResult defaultValue)
		{
			// Every exception is logged with a message chosen by its type: SQLite, JSON
			// serialization, then any other. It is then rethrown unchanged, so callers still see
			// the original exception.
			try
			{
				// Held across the awaited action, including any nested queries it runs, and
				// released when this method exits.
				using var gate = this.databaseConnection.Lock();
				if (this.databaseConnection.SqliteConnection.State != ConnectionState.Open)
				{
					loggingAdapter.Warning("Aborting due to closed connection.");
					// A closed connection is only logged as a warning; the caller receives
					// defaultValue and no exception.
					return defaultValue;
				}
				else
				{
					return await dataQueryingAction();
				}
			}
			catch (SQLiteException e)
			{
				loggingAdapter.Error(e, $"ACT Error querying");
				throw;
			}
			catch(JsonSerializationException e)
			{
				loggingAdapter.Error(e, "ACT Error serializing data");
				throw;
			}
			catch (Exception e)
			{
				loggingAdapter.Error(e, $"ACT Error");
				throw;
			}
		}
	}
}
