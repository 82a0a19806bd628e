using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Arc.Common.Interfaces;
using ArcAir.Logging;
using Newtonsoft.Json;

namespace ArcAir.DatabaseLayer.DatabaseAccess
{
	/// <summary>
	/// Runs caller-supplied SQL on a shared DatabaseConnection. Every operation holds the
	/// connection's lock for its whole body and runs on the thread pool.
	/// </summary>
	public class CefDbConnection
	{
		private readonly ILoggingAdapter _logger;

		private readonly DatabaseConnection _connection;

		private readonly MainWindow _mainWindow;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ArcAir.DatabaseLayer.DatabaseAccess.CefDbConnection" /> class.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public CefDbConnection(DatabaseConnection connection, MainWindow mainWindow)
		{
			_logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
			_connection = connection;
			_mainWindow = mainWindow;
		}

		/// <summary>
		/// Retrieves a database information in an async task.
		/// </summary>
		/// <param name="sql">SQL Query.</param>
		/// <returns>Task&lt;System.String&gt;.</returns>
		public async Task<string> QueryAsync(string sql)
		{
			return await Task.Run(() => ExecuteSelectScript(sql));
		}

		/// <summary>
		/// Inserts a database information in an async task.
		/// </summary>
		/// <param name="sql">SQL Query.</param>
		/// <param name="returnAutoPk">true, if auto primary key is to be returned; false, if the execution result is to be returned.</param>
		/// <returns>Task&lt;System.Int32&gt;.</returns>
		public async Task<int> InsertAsync(string sql, bool returnAutoPk)
		{
			return await Task.Run(() => ExecuteInsert(sql, returnAutoPk));
		}

		/// <summary>
		/// Deletes a database information in an async task.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns>Task&lt;System.Int32&gt;.</returns>
		public async Task<int> DeleteAsync(string sql)
		{
			return await Task.Run(() => ExecuteDelete(sql));
		}

		/// <summary>
		/// Updates a database information in an async task.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns>Task&lt;System.Int32&gt;.</returns>
		public async Task<int> UpdateAsync(string sql)
		{
			return await Task.Run(() => ExecuteUpdate(sql));
		}
		
		/// <summary>
		/// Executes a SQL script in an async task.
		/// </summary>
		/// <param name="sqlScriptsJson">JSON array of prepared SQL Script list.</param>
		/// <returns>Task.</returns>
		public async Task ExecuteSqlScriptsAsync(string sqlScriptsJson)
		{
			// Deserialization runs inside the task, so malformed JSON faults the returned task
			// rather than throwing synchronously.
			await Task.Run(() => ExecuteSqlScripts(JsonConvert.DeserializeObject<List<string>>(sqlScriptsJson)));
		}
		
		/// <summary>
		/// Executes a SELECT SQL Script.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns>System.String.</returns>
		private string ExecuteSelectScript(string sql)
		{
			// The using declaration keeps the lock until the method returns, covering the read and
			// the JSON serialization.
			using var gate = _connection.Lock();
			if (_connection.SqliteConnection.State != ConnectionState.Open)
			{
				_logger.Warning("Not executed, connection is not open!");
				// Callers can tell the two empty cases apart: a closed connection gives "", while
				// a query with no rows gives "[]".
				return string.Empty;
			}

			try
			{
				var result = new List<Dictionary<string, object>>();

				using (var command = _connection.SqliteConnection.CreateCommand())
				{
					command.CommandText = sql;
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var row = new Dictionary<string, object>();
							for (int i = 0; i < reader.FieldCount; i++)
							{
								// Columns with the same name share one dictionary key, so the
								// later column wins, e.g. "SELECT a.id, b.id" yields one "id"
								// holding b's value.
								row[reader.GetName(i)] = reader.GetValue(i);
							}

							result.Add(row);
						}
					}
				}

				return JsonConvert.SerializeObject(result);
			}
			catch (SQLiteException ex)
			{
				_logger.Error(ex, "SQLite exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
			catch (JsonSerializationException ex)
			{
				_logger.Error(ex, "JSON serialization exception thrown while executing SQL Script:" + Environment.NewLine + "{0}" +
				                  Environment.NewLine, sql);
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Exception thrown while executing SQL Script:" + Environment.NewLine + "{0}" + Environment.NewLine, sql);
				throw;
			}
		}

		/// <summary>
		/// Executes an INSERT.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <param name="returnAutoPk"><c>true</c> if auto incrementing primary key is returned; otherwise <c>false</c>.</param>
		/// <returns>System.Int32.</returns>
		private int ExecuteInsert(string sql, bool returnAutoPk)
		{
			using var gate = _connection.Lock();
			if (_connection.SqliteConnection.State != ConnectionState.Open)
			{
				_logger.Warning("Not executed, connection is not open!");
				// A closed connection returns 0, which looks the same as an insert that changed no
				// rows.
				return 0;
			}

			try
			{
				using (var command = _connection.SqliteConnection.CreateCommand())
				{
					command.CommandText = sql;
					var executeResult = command.ExecuteNonQuery();
					// Read under the same lock as the insert, so no other call on this connection
					// can run in between and change the last row id.
					var lastInsertRowId = (int) _connection.SqliteConnection.LastInsertRowId;
					// With returnAutoPk false, this returns the number of affected rows instead.
					return returnAutoPk ? lastInsertRowId : executeResult;
				}
			}
			catch (SQLiteException ex)
			{
				_logger.Error(ex, "SQLite exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
		}
		
		/// <summary>
		/// Executes an DELETE.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns>System.Int32.</returns>
		private int ExecuteDelete(string sql)
		{
			using var gate = _connection.Lock();
			if (_connection.SqliteConnection.State != ConnectionState.Open)
			{
				_logger.Warning("Not executed, connection is not open!");
				return 0;
			}

			try
			{
				using (var command = _connection.SqliteConnection.CreateCommand())
				{
					command.CommandText = sql;
					return command.ExecuteNonQuery();
				}
			}
			catch (SQLiteException ex)
			{
				_logger.Error(ex, "SQLite exception thrown while executing the SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Exception thrown while executing the SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
		}
		
		/// <summary>
		/// Executes the SQLite update.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns>System.Int32.</returns>
		private int ExecuteUpdate(string sql)
		{
			using var gate = _connection.Lock();
			if (_connection.SqliteConnection.State != ConnectionState.Open)
			{
				_logger.Warning("Not executed, connection is not open!");
				return 0;
			}

			try
			{
				using (var command = _connection.SqliteConnection.CreateCommand())
				{
					command.CommandText = sql;
					return command.ExecuteNonQuery();
				}
			}
			catch (SQLiteException sqle)
			{
				_logger.Error(sqle, "SQLite exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
				// Error code 10 is the one case that does not rethrow: the main window is asked to
				// shut down and 0 is returned, the same value as "connection not open" or "no rows
				// changed". Any other SQLite error code is rethrown.
				if (sqle.ErrorCode == 10)
				{
					_mainWindow.ShutdownOnDbError(this, new CancelEventArgs());
					return 0;
				}
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
				throw;
			}
		}
		
		/// <summary>
		/// Executes a series of SQL Scripts.
		/// </summary>
		/// <param name="sqlScripts">The SQL scripts.</param>
		private void ExecuteSqlScripts(List<string> sqlScripts)
		{
			using var gate = _connection.Lock();
			if (_connection.SqliteConnection.State != ConnectionState.Open)
			{
				_logger.Warning("Not executed, connection is not open!");
				return;
			}

			try
			{
				// Scripts run in list order and the first failure stops the rest. This method
				// opens no transaction, so scripts before the failing one stay applied.
				foreach (var sql in sqlScripts)
				{
					try
					{
						using (var command = _connection.SqliteConnection.CreateCommand())
						{
							command.CommandText = sql;
							command.ExecuteNonQuery();
						}
					}
					catch (SQLiteException sqle)
					{
						_logger.Error(sqle, "Exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
						throw;
					}
					catch (Exception ex)
					{
						_logger.Error(ex, "Exception thrown while executing SQL Script:" + Environment.NewLine + "{0}", sql);
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				// A failing script is logged by the inner catch with its SQL and logged again here
				// without it.
				_logger.Error(ex, "Exception thrown while executing SQL Script:");
				throw;
			}
		}
		
	}
}
