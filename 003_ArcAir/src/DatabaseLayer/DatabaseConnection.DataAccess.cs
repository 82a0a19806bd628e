using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.Common;
using ArcAir.Models;
using ArcAir.Models.AuditTrail;
using ArcAir.Models.WeldetixLicences;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArcAir.DatabaseLayer
{
    /// <summary>
    /// The members DataAccess wraps. A model is stored under its JSON names with the first letter in
    /// upper case (the column names of Schema.sql); JSON names without a column are not stored.
    /// </summary>
    public partial class DatabaseConnection
    {
        // Configuration (the one row Id = 1)
        public void SaveVersion(string version) => Update("UPDATE Configuration SET Version = @v WHERE Id = 1", ("@v", version));

        /// <summary>The stored value, as stored; nothing here counts it down.</summary>
        public double LoadRemainingTime() => Convert.ToDouble(Scalar("SELECT RemainingTime FROM Configuration WHERE Id = 1") ?? 0.0, CultureInfo.InvariantCulture);

        /// <summary>
        /// As with the other Configuration setters, no row is created: if the Id = 1 row is
        /// missing, the UPDATE changes nothing and nothing reports it.
        /// </summary>
        public void SaveLang(string lang) => Update("UPDATE Configuration SET Lang = @v WHERE Id = 1", ("@v", lang));

        /// <summary>The two passwords before it move down, so a sensor still set to one of them can be reached.</summary>
        public void SaveSensorPassword(string encrypted) => Update("UPDATE Configuration SET PreviousSensorPassword2 = PreviousSensorPassword1, " +
            "PreviousSensorPassword1 = SensorPassword, SensorPassword = @v WHERE Id = 1", ("@v", encrypted));

        /// <summary>
        /// System.Data.SQLite stores the bool as an integer, which FetchAutomaticReportSigning
        /// compares with 1.
        /// </summary>
        public void SaveAutomaticReportSigning(bool enabled) => Update("UPDATE Configuration SET AutomaticReportSigning = @v WHERE Id = 1", ("@v", enabled));

        /// <summary>
        /// A missing row or a NULL reads as 0L and so as false.
        /// </summary>
        public bool FetchAutomaticReportSigning() => Convert.ToInt64(Scalar("SELECT AutomaticReportSigning FROM Configuration WHERE Id = 1") ?? 0L) == 1;

        public void UpdateDefaultExportPath(string path) => Update("UPDATE Configuration SET DefaultExportPath = @v WHERE Id = 1", ("@v", path));

        /// <summary>
        /// The as cast gives null when the row or the value is missing.
        /// </summary>
        public string GetDefaultExportPath() => Scalar("SELECT DefaultExportPath FROM Configuration WHERE Id = 1") as string;

        // Users, roles, rights, passwords
        public List<User> LoadAllUsers() => WithProcesses(ReadUsers("SELECT * FROM Users WHERE IsServiceUser = 0"));

        /// <summary>
        /// Takes the lock itself rather than through Locked and holds it across the whole
        /// transaction.
        /// </summary>
        public User SaveUser(User user)
        {
            using (Lock())
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                // A new user (empty Guid) gets its id here, on the caller's own object.
                if (user.Id == Guid.Empty)
                {
                    user.Id = Guid.NewGuid();
                }

                // Upsert keeps the stored values of columns the model holds as null, such as a
                // password the page left out.
                Upsert("Users", user, new[] { "Id" });
                // Process links are rewritten in full, so a process dropped from the list is
                // unlinked; a null list unlinks every process.
                Execute("DELETE FROM UserProcesses WHERE UserId = @u", ("@u", user.Id.ToString()));
                foreach (var process in user.Processes ?? new List<Process>())
                {
                    Execute("INSERT INTO UserProcesses (UserId, ProcessId) VALUES (@u, @p)", ("@u", user.Id.ToString()), ("@p", process.Id.ToString()));
                }

                transaction.Commit();
                // The same object is returned, its id set for a new user.
                return user;
            }
        }

        public List<Right> LoadRights() => Locked(() => Query<Right>("SELECT * FROM Rights ORDER BY Id"));

        /// <summary>
        /// One query for the roles, then one more per role for its rights.
        /// </summary>
        public List<Role> LoadRoles() => Locked(() =>
        {
            var roles = Query<Role>("SELECT * FROM Roles");
            // A role keeps the right ids it was saved with; the name comes from Rights where it holds one.
            roles.ForEach(role => role.Rights = Query<Right>("SELECT RightId AS Id, Rights.Name FROM RoleRights LEFT JOIN Rights ON Rights.Id = RightId " +
                "WHERE RoleId = @r ORDER BY RightId", ("@r", role.Id.ToString())));
            return roles;
        });

        /// <summary>
        /// No id is generated here; a role is stored under whatever Id it carries. Its right links
        /// are replaced in full as in SaveUser.
        /// </summary>
        public bool SaveRole(Role role) => Locked(() =>
        {
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                Upsert("Roles", role, new[] { "Id" });
                Execute("DELETE FROM RoleRights WHERE RoleId = @r", ("@r", role.Id.ToString()));
                foreach (var right in role.Rights ?? new List<Right>())
                {
                    // Only the right ids are stored; LoadRoles joins the names from Rights.
                    Execute("INSERT INTO RoleRights (RoleId, RightId) VALUES (@r, @i)", ("@r", role.Id.ToString()), ("@i", right.Id));
                }

                transaction.Commit();
                // Always true when no exception is raised.
                return true;
            }
        });

        /// <summary>
        /// The first test holds for any row count, zero included, so it only makes the link rows go
        /// first; the result is true only when exactly one Roles row was deleted, so an unknown id
        /// gives false.
        /// </summary>
        public bool DeleteRole(string roleId) => Locked(() =>
            Execute("DELETE FROM RoleRights WHERE RoleId = @r", ("@r", roleId)) >= 0 && Execute("DELETE FROM Roles WHERE Id = @r", ("@r", roleId)) == 1);

        /// <summary>
        /// FirstOrDefault gives null while the row does not exist.
        /// </summary>
        public PasswordSecuritySettings FetchPasswordSettings() => Locked(() => Query<PasswordSecuritySettings>("SELECT * FROM PasswordSecuritySettings WHERE Id = 1").FirstOrDefault());

        /// <summary>
        /// The extra ("Id", 1) replaces the model's own Id, so the settings always go to row 1, and
        /// Upsert inserts that row if it is missing.
        /// </summary>
        public void UpdateSecuritySettings(PasswordSecuritySettings settings) => Locked(() => Upsert("PasswordSecuritySettings", settings, new[] { "Id" }, ("Id", 1)));

        /// <summary>
        /// Oldest first by Id.
        /// </summary>
        public List<PasswordHistory> FetchPasswordHistory(string userId) => Locked(() => Query<PasswordHistory>("SELECT * FROM PasswordHistory WHERE UserId = @u ORDER BY Id", ("@u", userId)));

        /// <summary>
        /// Id is left out of the insert so that the database supplies it.
        /// </summary>
        public void SavePasswordHistory(PasswordHistory entry) => Locked(() => Insert("PasswordHistory", entry, "Id"));

        public AutoLogoutSettings GetAutoLogoutSettings() => Locked(() => Query<AutoLogoutSettings>("SELECT * FROM AutoLogoutSettings WHERE Id = 1").FirstOrDefault());

        /// <summary>
        /// Pinned to row 1 in the same way as UpdateSecuritySettings.
        /// </summary>
        public void UpdateAutoLogoutSettings(AutoLogoutSettings settings) => Locked(() => Upsert("AutoLogoutSettings", settings, new[] { "Id" }, ("Id", 1)));

        // Processes and sensors
        public void SaveProcess(Process process) => Locked(() =>
        {
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                // A new process gets its Guid here, on the caller's object, so the caller can read
                // it after the call.
                if (process.Id == Guid.Empty)
                {
                    process.Id = Guid.NewGuid();
                }

                Upsert("Processes", process, new[] { "Id" });
                // Sensor links are replaced in full; INSERT OR IGNORE skips a link that breaks a
                // uniqueness rule of the table, such as a sensor listed twice, instead of failing
                // the transaction.
                Execute("DELETE FROM ProcessSensors WHERE ProcessId = @p", ("@p", process.Id.ToString()));
                foreach (var sensor in process.Sensors ?? new List<Sensor>())
                {
                    Execute("INSERT OR IGNORE INTO ProcessSensors (ProcessId, SensorGuid) VALUES (@p, @s)", ("@p", process.Id.ToString()), ("@s", sensor.Guid));
                }

                transaction.Commit();
                // Locked takes a Func<T>, so a value has to be returned.
                return 0;
            }
        });

        /// <summary>Each process with its sensors that are in the registry and not deleted.</summary>
        public List<Process> LoadProcesses() => Locked(() =>
        {
            // Sensors go through ReadSensor rather than Query<T> so that their axisOptions text is
            // parsed; a linked sensor marked deleted is left out but keeps its link row.
            var processes = Query<Process>("SELECT * FROM Processes ORDER BY Name");
            processes.ForEach(process => process.Sensors = Query("SELECT Sensor.* FROM Sensor JOIN ProcessSensors ON SensorGuid = Guid " +
                "WHERE ProcessId = @p AND IsDeleted = 0", ReadSensor, ("@p", process.Id.ToString())));
            return processes;
        });

        /// <summary>
        /// Three statements in one command text, run in turn: the links of both link tables go
        /// before the process row.
        /// </summary>
        public void DeleteProcess(string processId) =>
            Update("DELETE FROM ProcessSensors WHERE ProcessId = @p; DELETE FROM UserProcesses WHERE ProcessId = @p; DELETE FROM Processes WHERE Id = @p", ("@p", processId));

        public List<Process> GetAttachedProcesses(string sensorGuid) => Locked(() =>
            Query<Process>("SELECT Processes.* FROM Processes JOIN ProcessSensors ON ProcessId = Id WHERE SensorGuid = @s ORDER BY Name", ("@s", sensorGuid)));

        /// <summary>Marks the sensor of the measuring point deleted; false if no such sensor.</summary>
        public bool DeleteSensor(string measuringPoint) => Update("UPDATE Sensor SET IsDeleted = 1 WHERE MeasuringPoint = @m AND IsDeleted = 0", ("@m", measuringPoint)) > 0;

        /// <summary>
        /// Matches by Guid, deleted sensors included.
        /// </summary>
        public void UpdateMeasuringPoint(string guid, string measuringPoint) => Update("UPDATE Sensor SET MeasuringPoint = @m WHERE Guid = @g", ("@m", measuringPoint), ("@g", guid));

        /// <summary>
        /// Only sensors not marked deleted count, so a point whose sensor was deleted reads as
        /// free.
        /// </summary>
        public bool IsMeasuringPointExisting(string measuringPoint) => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Sensor WHERE MeasuringPoint = @m AND IsDeleted = 0", ("@m", measuringPoint))) > 0;

        // Reports. A saved report is pending (Transferred = 0) until ReportsTransferSuccess; ReportsTransferError
        // removes the pending ones, so a failed transfer from a device leaves no half set. List reports are made here: transferred.
        public List<Report> LoadReports() => Locked(() => Query<Report>("SELECT * FROM Reports ORDER BY Id"));

        /// <summary>
        /// The report is written as already transferred, with its Id left out so the database
        /// assigns it; that new id is then set as ReportListInfos.ReportId, and every column of the
        /// infos model is written.
        /// </summary>
        public long SaveListReport(string reportJson, string additionalReportListInfos) => Locked(() =>
        {
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                long reportId = Insert("Reports", JsonConvert.DeserializeObject<Report>(reportJson), "Id", ("Transferred", 1));
                Insert("ReportListInfos", JsonConvert.DeserializeObject<ReportListInfos>(additionalReportListInfos), null, ("ReportId", reportId));
                transaction.Commit();
                return reportId;
            }
        });

        public int SaveReport(Report report, List<ReportData> reportData) => Locked(() =>
        {
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                long reportId = Insert("Reports", report, "Id");
                // Only each entry's RegisterData is stored, one row per entry, keyed to the new
                // report id; if any insert fails, the transaction is disposed uncommitted and the
                // report row goes too.
                foreach (var register in reportData.Select(data => data.RegisterData))
                {
                    Execute("INSERT INTO ReportData (ReportId, Register, DataSource, SubValidationNumber, ValidationNumber, Value) VALUES (@r, @a, @d, @s, @n, @v)",
                        ("@r", reportId), ("@a", register.Register), ("@d", register.DataSource), ("@s", register.SubValidationNumber),
                        ("@n", register.ValidationNumber), ("@v", register.Value));
                }

                transaction.Commit();
                return (int)reportId;
            }
        });

        /// <summary>
        /// Child rows are removed before the report row, all in one command.
        /// </summary>
        public void DeleteReport(string reportId) => Update("DELETE FROM ReportData WHERE ReportId = @r; DELETE FROM ReportListInfos WHERE ReportId = @r; " +
            "DELETE FROM Reports WHERE Id = @r", ("@r", reportId));

        /// <summary>
        /// Confirms every pending report at once, whichever device it came from.
        /// </summary>
        public void ReportsTransferSuccess() => Update("UPDATE Reports SET Transferred = 1 WHERE Transferred = 0");

        /// <summary>
        /// The same child-first order as DeleteReport; each subquery runs while the pending Reports
        /// rows still exist, so their child rows are found.
        /// </summary>
        public void ReportsTransferError() => Update("DELETE FROM ReportData WHERE ReportId IN (SELECT Id FROM Reports WHERE Transferred = 0); " +
            "DELETE FROM ReportListInfos WHERE ReportId IN (SELECT Id FROM Reports WHERE Transferred = 0); DELETE FROM Reports WHERE Transferred = 0");

        public ReportSettings LoadReportSettings() => Locked(() => Query<ReportSettings>("SELECT * FROM ReportSettings WHERE Id = 1").FirstOrDefault());

        public void SaveReportSettings(ReportSettings settings) => Locked(() => Upsert("ReportSettings", settings, new[] { "Id" }, ("Id", 1)));

        /// <summary>
        /// Stamps the approval with the local time of the call.
        /// </summary>
        public void ApproveReportBy(long reportId, User user) => Update("UPDATE Reports SET ApprovedBy = @u, ApproveTimeStamp = @t WHERE Id = @r",
            ("@u", user.Id.ToString()), ("@t", DateTime.Now), ("@r", reportId));

        // Configuration profiles, default and user settings
        public ConfigurationProfile SaveConfigurationProfile(string id, string name, string profile)
        {
            // A null or empty id creates a new profile under a fresh Guid text; the returned
            // object carries the id used, so the caller learns a new one.
            var saved = new ConfigurationProfile { Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id, Name = name, Profile = profile };
            Locked(() => Upsert("ConfigurationProfiles", saved, new[] { "Id" }));
            return saved;
        }

        public List<ConfigurationProfile> LoadConfigProfiles() => Locked(() => Query<ConfigurationProfile>("SELECT * FROM ConfigurationProfiles ORDER BY Name"));

        /// <summary>
        /// True only when exactly one profile was removed.
        /// </summary>
        public bool DeleteConfigurationProfile(string id) => Update("DELETE FROM ConfigurationProfiles WHERE Id = @i", ("@i", id)) == 1;

        /// <summary>
        /// Null when the category has no row or its value is NULL.
        /// </summary>
        public string LoadDefaultSettings(string category) => Scalar("SELECT Settings FROM DefaultSettings WHERE Category = @c", ("@c", category)) as string;

        /// <summary>
        /// INSERT OR REPLACE counts one changed row whether it inserted a new row or replaced a
        /// conflicting one.
        /// </summary>
        public bool SaveDefaultSettings(string category, string settings) =>
            Update("INSERT OR REPLACE INTO DefaultSettings (Category, Settings) VALUES (@c, @s)", ("@c", category), ("@s", settings)) == 1;

        public string LoadUserSettings(string userId, string category) =>
            Scalar("SELECT Settings FROM UserSettings WHERE UserId = @u AND Category = @c", ("@u", userId), ("@c", category)) as string;

        public bool SaveUserSettings(string userId, string category, string settings) =>
            Update("INSERT OR REPLACE INTO UserSettings (UserId, Category, Settings) VALUES (@u, @c, @s)", ("@u", userId), ("@c", category), ("@s", settings)) == 1;

        /// <summary>True once the user has no settings left, also when there were none.</summary>
        public bool DeleteUserSettings(string userId) => Update("DELETE FROM UserSettings WHERE UserId = @u", ("@u", userId)) >= 0;

        // Audit trail and synchronisation
        /// <summary>Stores the entry with its checksum; false if an entry with its id is stored already.</summary>
        public bool SaveEventLog(EventLog eventLog) => Update("INSERT OR IGNORE INTO EventLog (Id, Timestamp, EventName, UserId, ModifiedData, MachineId, " +
            "DetailInfo, Comment, Information, CheckSum) VALUES (@i, @t, @e, @u, @m, @s, @d, @c, @n, @k)",
            ("@i", eventLog.Id.ToString()), ("@t", eventLog.Timestamp.ToString(ChecksumCalculator.AuditTrailTimestampFormat, CultureInfo.InvariantCulture)),
            ("@e", eventLog.EventName), ("@u", eventLog.UserId), ("@m", eventLog.ChangedData), ("@s", eventLog.Source), ("@d", eventLog.DetailInfo),
            ("@c", eventLog.Comment), ("@n", eventLog.Information), ("@k", ChecksumCalculator.CalculateAuditTrailChecksum(eventLog))) == 1;

        // An event names its user (UserId holds the name), as the audit-trail report matches it.
        public List<EventLog> LoadAuditTrail() => Locked(() => Query("SELECT EventLog.*, Users.Name AS UserName FROM EventLog LEFT JOIN Users ON Users.Name = EventLog.UserId " +
            "ORDER BY Timestamp", reader => new EventLog
            {
                Id = Guid.Parse(reader.GetValue<string>("Id")),
                Timestamp = DateTime.ParseExact(reader.GetValue<string>("Timestamp"), ChecksumCalculator.AuditTrailTimestampFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                EventName = reader.GetStringOrNull("EventName"),
                UserId = reader.GetStringOrNull("UserId"),
                UserName = reader.GetStringOrNull("UserName"),
                ChangedData = reader.GetStringOrNull("ModifiedData"),
                Source = reader.GetStringOrNull("MachineId"),
                DetailInfo = reader.GetStringOrNull("DetailInfo"),
                Comment = reader.GetStringOrNull("Comment"),
                Information = reader.GetStringOrNull("Information"),
                Checksum = reader.GetStringOrNull("CheckSum"),
            }));

        public GeneralInfo GetGeneralInfo() => Locked(() => Query<GeneralInfo>("SELECT * FROM GeneralInfo WHERE Id = 1").FirstOrDefault());

        /// <summary>
        /// Pinned to row 1 like the other settings.
        /// </summary>
        public void UpdateGeneralInfo(GeneralInfo generalInfo) => Locked(() => Upsert("GeneralInfo", generalInfo, new[] { "Id" }, ("Id", 1)));

        public List<LastDeviceSynchronization> GetLastDeviceSynchronizations(string deviceId) => Locked(() =>
            Query<LastDeviceSynchronization>("SELECT * FROM LastDeviceSynchronization WHERE DeviceId = @d", ("@d", deviceId)));

        /// <summary>
        /// Keyed on DeviceId alone, so through this member a device gets one row that is updated in
        /// place.
        /// </summary>
        public void UpdateLastDeviceSynchronizations(LastDeviceSynchronization sync) => Locked(() => Upsert("LastDeviceSynchronization", sync, new[] { "DeviceId" }));

        // Weldetix licences
        public void SaveActiveWeldetixLicence(List<SensorLicence> licences) => Locked(() =>
        {
            // Each licence is keyed by LicenceId and RawSensorId together, and its State is forced
            // to "Active" whatever the model holds.
            licences.ForEach(licence => Upsert("WeldetixLicence", licence, new[] { "LicenceId", "RawSensorId" }, ("State", "Active")));
            return 0;
        });

        /// <summary>The licences held by the other sensors, which can be transferred to this one.</summary>
        public List<SensorLicence> GetAvailableWeldetixSensors(string ownSensorId) => Locked(() =>
            Query<SensorLicence>("SELECT * FROM WeldetixLicence WHERE RawSensorId <> @s ORDER BY RawSensorId, LicenceId", ("@s", ownSensorId)));

        /// <summary>
        /// Both key parts must match, so the same licence held by another sensor stays.
        /// </summary>
        public void RemoveTransferredWeldetixLicenceBy(SensorLicence licence) => Update("DELETE FROM WeldetixLicence WHERE LicenceId = @l AND RawSensorId = @s",
            ("@l", licence.LicenceId), ("@s", licence.RawSensorId));

        // Wired connection
        public WiredConnectionSettings GetWiredConnectionSettings() => Locked(() => Query<WiredConnectionSettings>("SELECT * FROM WiredConnectionSettings WHERE Id = 1").FirstOrDefault());

        /// <summary>
        /// Upsert returns 1 on every path that does not throw, so this is true unless an exception
        /// is raised.
        /// </summary>
        public bool SaveWiredConnectionSettings(WiredConnectionSettings settings) => Locked(() => Upsert("WiredConnectionSettings", settings, new[] { "Id" }, ("Id", 1)) == 1);

        public List<Rs485Device> LoadRs485Devices() => Locked(() => Query<Rs485Device>("SELECT * FROM Rs485Devices ORDER BY Id"));

        /// <summary>The list replaces the stored one.</summary>
        public bool SaveRs485Devices(List<Rs485Device> devices) => Locked(() =>
        {
            // The delete and the inserts share one transaction, so a failed insert rolls the
            // delete back and the old list stays.
            using (var transaction = SqliteConnection.BeginTransaction())
            {
                Execute("DELETE FROM Rs485Devices");
                // An Id of 0 is left out so the database supplies it; any other Id is inserted as
                // it is.
                devices.ForEach(device => Insert("Rs485Devices", device, device.Id == 0 ? "Id" : null));
                transaction.Commit();
                return true;
            }
        });

        /// <summary>
        /// Called on the list from ReadUsers; each user's Processes is replaced by the processes
        /// linked in UserProcesses, one query per user.
        /// </summary>
        private List<User> WithProcesses(List<User> users) => Locked(() =>
        {
            users.ForEach(user => user.Processes = Query<Process>("SELECT Processes.* FROM Processes JOIN UserProcesses ON ProcessId = Id WHERE UserId = @u ORDER BY Name",
                ("@u", user.Id.ToString())));
            return users;
        });

        private static Sensor ReadSensor(SQLiteDataReader reader)
        {
            var row = ReadRow(reader);
            // The column holds JSON text; parsing it lets ToObject bind it as structured data
            // rather than as a string, and a missing or NULL value ends as a JSON null.
            row["axisOptions"] = row.Value<string>("axisOptions") is string axisOptions ? JToken.Parse(axisOptions) : null;
            return row.ToObject<Sensor>();
        }

        // The helpers below do not take the lock; the public members do.
        private T Locked<T>(Func<T> action)
        {
            // Lock()'s result is disposed when the action returns or throws, so it is held for
            // exactly the call.
            using (Lock())
            {
                return action();
            }
        }

        /// <summary>
        /// The locked form of Execute for a single call from a public member; members that already
        /// hold the lock call Execute directly.
        /// </summary>
        private int Update(string sql, params (string Name, object Value)[] parameters) => Locked(() => Execute(sql, parameters));

        private int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = Command(sql, parameters))
            {
                // The changed-row count that DeleteRole, SaveEventLog and others compare with 1.
                return command.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, params (string Name, object Value)[] parameters) => Locked(() =>
        {
            using (var command = Command(sql, parameters))
            {
                var value = command.ExecuteScalar();
                // DBNull becomes null so that callers can use ?? and as; a query with no row gives
                // null from ExecuteScalar as well.
                return value is DBNull ? null : value;
            }
        });

        private SQLiteCommand Command(string sql, (string Name, object Value)[] parameters)
        {
            var command = new SQLiteCommand(sql, SqliteConnection);
            foreach (var (name, value) in parameters)
            {
                // A C# null is bound as DBNull, i.e. SQL NULL; the caller disposes the command.
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }

            return command;
        }

        /// <summary>
        /// Columns reach members by the model's JSON names, e.g. "RightId AS Id" in LoadRoles fills
        /// the right's Id.
        /// </summary>
        private List<T> Query<T>(string sql, params (string Name, object Value)[] parameters) => Query(sql, reader => ReadRow(reader).ToObject<T>(), parameters);

        /// <summary>
        /// Every row is read into memory before returning; the reader is closed before the command.
        /// </summary>
        private List<T> Query<T>(string sql, Func<SQLiteDataReader, T> read, params (string Name, object Value)[] parameters)
        {
            var rows = new List<T>();
            using (var command = Command(sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(read(reader));
                }
            }

            return rows;
        }

        private static JObject ReadRow(SQLiteDataReader reader)
        {
            var row = new JObject();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // A NULL leaves the model's default, so a non-nullable member reads as its default.
                var name = reader.GetName(i);
                if (!reader.IsDBNull(i))
                {
                    // The first letter is lowered, e.g. IsDeleted becomes isDeleted; ToObject
                    // ignores a name that the model lacks.
                    row[char.ToLowerInvariant(name[0]) + name.Substring(1)] = JToken.FromObject(reader.GetValue(i));
                }
            }

            return row;
        }

        /// <summary>The model's JSON values that have a column in the table, with the extra values.</summary>
        private List<(string Name, object Value)> Columns(string table, object model, string skip, (string Name, object Value)[] extra)
        {
            // The column names are read on every call; property "sensorPassword" becomes
            // "SensorPassword" and is kept only if such a column exists, compared without case.
            // The skipped column and any name given in extra drop out, and the extra pairs are
            // appended, so an extra value wins.
            var columns = new HashSet<string>(Query("SELECT name FROM pragma_table_info(@t)", reader => reader.GetString(0), ("@t", table)), StringComparer.OrdinalIgnoreCase);
            return JObject.FromObject(model).Properties()
                .Select(property => (Name: char.ToUpperInvariant(property.Name[0]) + property.Name.Substring(1), Value: (property.Value as JValue)?.Value))
                .Where(column => columns.Contains(column.Name) && !string.Equals(column.Name, skip, StringComparison.OrdinalIgnoreCase)
                    && !extra.Any(e => string.Equals(e.Name, column.Name, StringComparison.OrdinalIgnoreCase)))
                .Concat(extra).ToList();
        }

        /// <summary>Inserts the model (without the column skip) and gives the new row id.</summary>
        private long Insert(string table, object model, string skip, params (string Name, object Value)[] extra)
        {
            var columns = Columns(table, model, skip, extra);
            // Parameters are numbered by position, e.g. columns Name and Profile give "INSERT INTO
            // T (Name, Profile) VALUES (@p0, @p1)"; only values are bound, the table and column
            // names are built into the text.
            Execute($"INSERT INTO {table} ({string.Join(", ", columns.Select(c => c.Name))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})",
                columns.Select((c, i) => ("@p" + i, c.Value)).ToArray());
            // Read while the caller still holds the lock, so it is the row id of this insert.
            return SqliteConnection.LastInsertRowId;
        }

        /// <summary>
        /// Updates the row with the model's keys, or inserts it; the columns the model does not hold keep their values, and so do
        /// a user's columns that it holds as null (the page edits a user without its password). Other settings are stored whole.
        /// </summary>
        private int Upsert(string table, object model, string[] keys, params (string Name, object Value)[] extra)
        {
            var columns = Columns(table, model, null, extra).Where(c => c.Value != null || table != "Users").ToList();
            var parameters = columns.Select((c, i) => ("@p" + i, c.Value)).ToArray();
            // Gives a column's parameter by name, so a key reuses its SET parameter in WHERE, e.g.
            // Id at @p0 gives "UPDATE Roles SET Id = @p0, Name = @p1 WHERE Id = @p0".
            string Column(string name) => "@p" + columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            var changed = Execute($"UPDATE {table} SET {string.Join(", ", columns.Select(c => c.Name + " = " + Column(c.Name)))} " +
                $"WHERE {string.Join(" AND ", keys.Select(k => k + " = " + Column(k)))}", parameters);
            if (changed == 0)
            {
                // No row matched the keys; Insert reads the columns again without the Users
                // filter, so here null values are written too.
                Insert(table, model, null, extra);
            }

            // Returns 1 whether it updated or inserted.
            return 1;
        }
    }
}
