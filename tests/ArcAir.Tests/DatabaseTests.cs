/*
 * Checks how the database service creates, validates, names and locks the SQLite files in its path
 * list, and how raw SQL and device data pass through the connection it opened. Each test has its
 * own temporary folder; ForeignDb makes a readable SQLite file with only an unrelated table, so
 * schema checks have something to reject. Open joins the parts as the application does, and Cef
 * builds the browser-side connection object without a window so its SQL methods can run.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Arc.Common.Util;
using ArcAir.BusinessLogic;
using ArcAir.Common;
using ArcAir.DatabaseLayer;
using ArcAir.DatabaseLayer.DatabaseAccess;
using ArcAir.Logging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ArcAir.Tests
{
    // DatabaseService keeps its path list in the working-folder settings file of the machine.
    [Collection("Global")]
    public class DatabaseTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirDb" + Guid.NewGuid().ToString("N"))).FullName;

        private string Db(string name) => Path.Combine(dir, name);

        public void Dispose() => Directory.Delete(dir, true);

        private static void ForeignDb(string path)
        {
            using var c = new SQLiteConnection("Data Source=" + path);
            c.Open();
            new SQLiteCommand("CREATE TABLE other (x)", c).ExecuteNonQuery();
        }

        // As MainWindow joins them: one connection, the service on it, OpenDb("", true).
        private (DatabaseConnection, DatabaseService) Open(string db)
        {
            var connection = new DatabaseConnection();
            var service = new DatabaseService(connection);
            service.SaveDatabasePaths(db);
            service.OpenDb(string.Empty, true);
            return (connection, service);
        }

        [Fact]
        public void NewTemplateIsCreatedWithSchemaSeedAndLockFile()
        {
            var (connection, service) = Open(Db("new.sqlite"));

            // The lock file sits beside the database with the same base name and a .lock
            // extension; its first line is the machine name.
            Assert.True(service.ValidateSchema(Db("new.sqlite")));
            Assert.Equal(Db("new.lock"), service.GetCurrentLockFilePath());
            Assert.Equal(Environment.MachineName, File.ReadAllLines(Db("new.lock"))[0]);
            Assert.Equal("en-us", service.GetLanguageConfig());
            // A fresh template has an empty sensor id map but already holds the service user.
            Assert.Empty(connection.LoadUniqueSensorIdMap());
            Assert.Equal("ServiceUser", (string)JObject.Parse(service.GetServiceUser())["name"]);

            // The password is stored encrypted; GetFullConfig returns it decrypted in
            // configurations.sensorPassword.
            var update = new SQLiteCommand("UPDATE Configuration SET SensorPassword = @password", connection.SqliteConnection);
            update.Parameters.AddWithValue("@password", EncryptAndDecrypt.EncryptAes("4711"));
            update.ExecuteNonQuery();
            var config = JObject.Parse(service.GetFullConfig());
            Assert.Equal("UserTab", (string)config["permission"]);
            Assert.Equal("4711", (string)config["configurations"]["sensorPassword"]);
            connection.Close();
        }

        [Fact]
        public void FileWithoutSchemaFailsValidationAndNextFreeNameIsOpenedFirstInTheList()
        {
            ForeignDb(Db("old.sqlite"));
            // The file lacking the schema is left as it is: a new template is made at
            // old(0).sqlite and put first in the list, ahead of the old path.
            var (_, service) = Open(Db("old.sqlite"));
            Assert.False(service.ValidateSchema(Db("old.sqlite")));
            Assert.True(service.ValidateSchema(Db("old(0).sqlite")));
            Assert.Equal(Db("old(0).sqlite") + "," + Db("old.sqlite"), service.GetAllDatabasePathRecords());

            ForeignDb(Db("n(2).sqlite"));
            ForeignDb(Db("n(3).sqlite"));
            (_, service) = Open(string.Join(",", Db("n(2).sqlite"), Db("a.sqlite"), Db("b.sqlite"), Db("c.sqlite"), Db("d.sqlite")));
            // n(3) exists on disk, so the next free name is n(4); it goes first and the list keeps
            // five entries, so d.sqlite drops off the end.
            Assert.Equal(string.Join(",", Db("n(4).sqlite"), Db("n(2).sqlite"), Db("a.sqlite"), Db("b.sqlite"), Db("c.sqlite")), service.GetAllDatabasePathRecords());
            Assert.True(service.ValidateSchema(Db("n(4).sqlite")));

            var folder = Directory.CreateDirectory(Db("data(1)")).FullName;
            ForeignDb(Path.Combine(folder, "old.sqlite"));
            (_, service) = Open(Path.Combine(folder, "old.sqlite"));
            // The (1) in the folder name does not count: the new file inside it is still
            // old(0).sqlite.
            Assert.True(service.ValidateSchema(Path.Combine(folder, "old(0).sqlite")));
        }

        [Fact]
        public void PathListEntriesAreDeletedAndGuardedByLocks()
        {
            var (_, service) = Open(Db("a.sqlite"));
            service.SaveDatabasePaths(string.Join(",", Db("a.sqlite"), Db("b.sqlite"), Db("c.sqlite"), Db("d.sqlite")));

            // Given a lock path, the entry whose .sqlite path matches, b here, leaves the list.
            service.DeleteDatabasePath(Db("b.lock"));
            Assert.Equal(string.Join(",", Db("a.sqlite"), Db("c.sqlite"), Db("d.sqlite")), service.GetAllDatabasePathRecords());
            // The machine-wide settings file is read directly, to see the list as written to disk.
            var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/AlrivelWorkingDirectory/ArcAir.exe.config";
            Assert.Contains(Db("a.sqlite") + ",,", File.ReadAllText(file));

            File.WriteAllLines(Db("d.lock"), new[] { "OtherMachine" });
            // A lock file naming another machine stops the switch to d, and the exception message
            // is that machine's name.
            var e = Assert.Throws<DatabaseLockException>(() => service.SaveDatabasePaths(Db("d.sqlite")));
            Assert.Equal("OtherMachine", e.Message);
            service.SaveDatabasePaths(Db("c.sqlite"));
            // Moving to c leaves the other machine's lock file on d in place.
            Assert.True(File.Exists(Db("d.lock")));

            // a.sqlite is taken in the target folder, so the copy is named a(1).sqlite; the folder
            // is passed with a trailing separator.
            Assert.Equal(Db("a(1).sqlite"), service.CopyDatabase(Db("a.sqlite"), dir + Path.DirectorySeparatorChar, "a.sqlite"));
            Assert.True(service.ValidateSchema(Db("a(1).sqlite")));
        }

        // CefDbConnection's constructor and its update take the WPF window, which does not load here: the object is
        // made without the constructor, with the two fields the constructor sets, and UpdateAsync is not called.
        private static CefDbConnection Cef(DatabaseConnection connection)
        {
            // The field names must match the private fields, or GetField returns null and the
            // SetValue call throws.
            var cef = (CefDbConnection)RuntimeHelpers.GetUninitializedObject(typeof(CefDbConnection));
            typeof(CefDbConnection).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cef, connection);
            typeof(CefDbConnection).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cef, LoggingFactory.Instance.GetLoggingAdapter(typeof(CefDbConnection)));
            return cef;
        }

        [Fact]
        public async Task RawSqlRoundTripsThroughCefDbConnection()
        {
            var connection = new DatabaseConnection();
            var cef = Cef(connection);
            // Before any database is open the query answers with an empty string.
            Assert.Equal(string.Empty, await cef.QueryAsync("SELECT * FROM Rs485Devices"));

            new DatabaseService(connection).OpenDb(Db("raw.sqlite"), false);
            Assert.Equal(1, await cef.InsertAsync("INSERT INTO Rs485Devices (ManufacturerName) VALUES ('FTDI')", false));
            // The result is 1 for the first insert and 2, the new row's id, for the second with
            // the flag set.
            Assert.Equal(2, await cef.InsertAsync("INSERT INTO Rs485Devices (ManufacturerName) VALUES ('Prolific')", true));
            await cef.ExecuteSqlScriptsAsync("[\"UPDATE Rs485Devices SET ProductName = 'USB' WHERE Id = 2\"]");
            // DeleteAsync returns the count of removed rows.
            Assert.Equal(1, await cef.DeleteAsync("DELETE FROM Rs485Devices WHERE Id = 1"));
            // Scripts run in array order: IsDefault is set before row 5 exists, so row 5 keeps 0.
            await cef.ExecuteSqlScriptsAsync("[\"UPDATE Rs485Devices SET IsDefault = 1\", \"INSERT INTO Rs485Devices (Id, ManufacturerName) VALUES (5, 'X')\"]");

            var rows = JArray.Parse(await cef.QueryAsync("SELECT Id, ProductName, IsDefault FROM Rs485Devices ORDER BY Id"));
            // Rows come back as compact JSON objects keyed by the selected column names, with SQL
            // NULL as null.
            Assert.Equal("[{\"Id\":2,\"ProductName\":\"USB\",\"IsDefault\":1},{\"Id\":5,\"ProductName\":null,\"IsDefault\":0}]", rows.ToString(Newtonsoft.Json.Formatting.None));
            // A statement that is not SQL makes the whole script call throw.
            await Assert.ThrowsAsync<SQLiteException>(() => cef.ExecuteSqlScriptsAsync("[\"DELETE FROM Rs485Devices\", \"NOT SQL\"]"));
            connection.Close();
        }

        [Fact]
        public async Task DeviceDataLoadsLinkSensorsWithInstrumentsAndSaveFailsOnSqlite()
        {
            var (connection, _) = Open(Db("device.sqlite"));
            await Cef(connection).ExecuteSqlScriptsAsync("[\"INSERT INTO link_sensor VALUES ('LS1')\", \"INSERT INTO link_sensor VALUES ('LS2')\"," +
                "\"INSERT INTO instrument VALUES ('LS1', 0, 'U1', 1, 0.5, 2, 'm/s')\", \"INSERT INTO instrument VALUES ('LS1', 1, NULL, 2, 0, 1, 'cfm')\"]");
            var devices = new DeviceDataAccess(connection);

            var sensors = JArray.Parse(await devices.LoadSensorsAsync());
            Assert.Equal(new[] { "LS1", "LS2" }, sensors.Select(s => (string)s["link_sensor_serial_number"]));
            // Instruments are nested under their sensor in insert order, and LS2 gets an empty
            // array.
            Assert.Equal(new[] { "m/s", "cfm" }, sensors[0]["instrument"].Select(i => (string)i["airflow_unit"]));
            Assert.Empty(sensors[1]["instrument"]);

            // The given save statements are another database's dialect: SQLite rejects them and the save rolls back.
            var json = "[{\"link_sensor_serial_number\":\"LS3\",\"measurement_time\":\"2024-01-01 10:00:00\",\"measurement_value\":\"1\",\"measurement_unit\":\"Pa\"," +
                "\"instrument_index\":0,\"measurement_speed\":\"1\",\"pitot_constant\":1,\"dpt_offset\":\"0\",\"instrument\":[]}]";
            await Assert.ThrowsAsync<SQLiteException>(() => devices.SaveSensorsAsync(json));
            Assert.Equal(2, JArray.Parse(await devices.LoadSensorsAsync()).Count);
            connection.Close();
        }
    }
}
