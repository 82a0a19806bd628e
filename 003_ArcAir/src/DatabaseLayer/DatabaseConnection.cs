/*
 * Keeps one SQLite connection object that is reopened on another file rather than replaced, and
 * serializes calls on it with a single-slot gate that Lock takes and the returned Releaser gives
 * back on disposal. OpenDatabase closes the connection, points it at the new path, opens it, and
 * runs the embedded schema script when the file did not exist before. ValidateSchema checks a file
 * on its own short-lived read-only connection by comparing the table names declared in the schema
 * script with those in sqlite_master. The load methods map row columns onto models, with flag
 * columns read as true only when they hold 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Arc.Communication.Common.Data;
using ArcAir.Models;

namespace ArcAir.DatabaseLayer
{
    /// <summary>
    /// Owns the one SQLite connection of the open template. The connection object is never replaced,
    /// so every query and bound object holding this instance follows a switch of template.
    /// </summary>
    public partial class DatabaseConnection
    {
        private const string DefaultLanguage = "en-us";

        /// <summary>
        /// The script is read from the embedded resource once, on first use, and then shared by
        /// OpenDatabase and ValidateSchema; Lazy's default mode lets only one thread run the read.
        /// </summary>
        private static readonly Lazy<string> SchemaScript = new Lazy<string>(() =>
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ArcAir.Schema.sql"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        });

        /// <summary>
        /// Calls from the page run in parallel on the one connection; each call holds this gate.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public DatabaseConnection()
        {
            SqliteConnection = new SQLiteConnection();
        }

        public SQLiteConnection SqliteConnection { get; }

        public SQLiteConnection connection => SqliteConnection;

        /// <summary>
        /// Holds the connection for one caller until the result is disposed.
        /// </summary>
        public IDisposable Lock()
        {
            // Wait has no timeout and SemaphoreSlim is not reentrant, so a caller must dispose one
            // Lock before taking another on the same instance, or it blocks forever.
            gate.Wait();
            return new Releaser(gate);
        }

        public void OpenDatabase(string path, bool create)
        {
            using (Lock())
            {
                // Closing first lets the same object, and everything holding it, be pointed at the
                // new path.
                SqliteConnection.Close();
                // Existence is checked before Open, because Open with FailIfMissing off creates
                // the file. For example, with create true and a missing file, Open makes an empty
                // file, isNew is true, and the schema runs. With create false, FailIfMissing is
                // on, so Open throws before the schema step.
                bool isNew = !File.Exists(path);
                SqliteConnection.ConnectionString = ConnectionString(path, !create, false);
                SqliteConnection.Open();
                if (isNew)
                {
                    // The whole schema runs in one transaction, so a failing statement leaves no
                    // partial set of tables committed.
                    using (var transaction = SqliteConnection.BeginTransaction())
                    using (var command = new SQLiteCommand(SchemaScript.Value, SqliteConnection, transaction))
                    {
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// True if the file holds every table of the schema.
        /// </summary>
        public bool ValidateSchema(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            // Each "CREATE TABLE name" in the script yields one required table name.
            var required = Regex.Matches(SchemaScript.Value, @"CREATE TABLE (\w+)").Select(m => m.Groups[1].Value);
            try
            {
                // A separate connection leaves the open template and the gate untouched.
                // FailIfMissing and ReadOnly keep the check from creating or changing the file,
                // and a file SQLite cannot read raises SQLiteException, which returns false.
                using (var check = new SQLiteConnection(ConnectionString(path, true, true)))
                {
                    check.Open();
                    // Matching ignores case, as SQLite table names do.
                    var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", check))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tables.Add(reader.GetString(0));
                        }
                    }

                    // Extra tables in the file are allowed; only a missing required table fails
                    // the check.
                    return required.All(tables.Contains);
                }
            }
            catch (SQLiteException)
            {
                return false;
            }
        }

        public void Close()
        {
            using (Lock())
            {
                SqliteConnection.Close();
            }
        }

        public Configuration LoadConfiguration()
        {
            using (Lock())
            using (var command = new SQLiteCommand("SELECT * FROM Configuration WHERE Id = 1", SqliteConnection))
            using (var reader = command.ExecuteReader())
            {
                // Without a row with Id 1, a default Configuration is returned rather than null.
                if (!reader.Read())
                {
                    return new Configuration();
                }

                return new Configuration
                {
                    SensorPassword = reader.GetStringOrNull("SensorPassword"),
                    PreviousSensorPassword1 = reader.GetStringOrNull("PreviousSensorPassword1"),
                    PreviousSensorPassword2 = reader.GetStringOrNull("PreviousSensorPassword2"),
                    DefaultSensorPassword = reader.GetStringOrNull("DefaultSensorPassword"),
                    ServiceSensorPassword = reader.GetStringOrNull("ServiceSensorPassword"),
                    Lang = reader.GetStringOrNull("Lang"),
                    Version = reader.GetStringOrNull("Version"),
                    Timestamp = reader.GetDatetimeOrNull("Timestamp") ?? default,
                    IsVersionDowngradeTime = reader.GetIntOrNull("IsVersionDowngradeTime") == 1,
                    ElectronicReportSigningEnabled = reader.GetIntOrNull("ElectronicReportSigningEnabled") == 1,
                };
            }
        }

        public string LoadLanguageConfiguration()
        {
            using (Lock())
            using (var command = new SQLiteCommand("SELECT Lang FROM Configuration WHERE Id = 1", SqliteConnection))
            {
                // A missing row gives null and a NULL column gives DBNull; "as string" turns both
                // into null, so either case falls back to the default language.
                return command.ExecuteScalar() as string ?? DefaultLanguage;
            }
        }

        /// <summary>
        /// The active users the page works with; the service user is not among them.
        /// </summary>
        public List<User> LoadUsers()
        {
            return WithProcesses(ReadUsers("SELECT * FROM Users WHERE IsActive = 1 AND IsServiceUser = 0"));
        }

        public User GetServiceUser()
        {
            // Only the first matching row is taken; with none, the result is null.
            return ReadUsers("SELECT * FROM Users WHERE IsServiceUser = 1 LIMIT 1").FirstOrDefault();
        }

        public List<UniqueSensorIdMap> LoadUniqueSensorIdMap() => Locked(() =>
            Query("SELECT * FROM UniqueSensorIdMap ORDER BY Id", reader => new UniqueSensorIdMap
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                SensorRef = reader.GetStringOrNull("SensorRef"),
                ExtensionNr = reader.GetStringOrNull("ExtensionNr"),
                SerialNr = reader.GetStringOrNull("SerialNr"),
                FullName = reader.GetStringOrNull("FullName"),
                SensorType = reader.GetStringOrNull("SensorType"),
                Pmc1Name = reader.GetStringOrNull("Pmc1Name"),
                Pmc2Name = reader.GetStringOrNull("Pmc2Name"),
            }));

        /// <summary>
        /// Id must hold a GUID string, since Guid.Parse throws otherwise, while a null or
        /// unparseable RoleId becomes Guid.Empty.
        /// </summary>
        private List<User> ReadUsers(string sql) => Locked(() =>
            Query(sql, reader => new User
            {
                Id = Guid.Parse(reader.GetString(reader.GetOrdinal("Id"))),
                Name = reader.GetStringOrNull("Name"),
                FirstName = reader.GetStringOrNull("FirstName"),
                LastName = reader.GetStringOrNull("LastName"),
                Organization = reader.GetStringOrNull("Organization"),
                Password = reader.GetStringOrNull("Password"),
                Salt = reader.GetStringOrNull("Salt"),
                RoleId = Guid.TryParse(reader.GetStringOrNull("RoleId"), out var roleId) ? roleId : Guid.Empty,
                IsActive = reader.GetIntOrNull("IsActive") == 1,
                IsFirstLogin = reader.GetIntOrNull("IsFirstLogin") == 1,
                PasswordExpirationTimestamp = reader.GetStringOrNull("PasswordExpirationTimestamp"),
                PasswordExpirationDuration = reader.GetIntOrNull("PasswordExpirationDuration") ?? 0,
                PasswordExpirationUnit = reader.GetStringOrNull("PasswordExpirationUnit"),
            }));

        private static string ConnectionString(string path, bool failIfMissing, bool readOnly)
        {
            // BinaryGUID false makes GUIDs travel as text, which matches reading Id with GetString
            // and Guid.Parse in ReadUsers.
            return new SQLiteConnectionStringBuilder
            {
                DataSource = path,
                Version = 3,
                BinaryGUID = false,
                FailIfMissing = failIfMissing,
                ReadOnly = readOnly,
            }.ConnectionString;
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose()
            {
                // Exchange clears the field, so only the first Dispose releases the gate. A second
                // release would exceed the maximum count of 1 and throw SemaphoreFullException.
                Interlocked.Exchange(ref semaphore, null)?.Release();
            }
        }
    }
}
