/*
 * Exercises the data-access layer over a fresh SQLite template made in a temporary folder for each
 * test. Most checks write through the JSON-string methods and read back either through them or
 * with raw SQL on the shared connection, so both the returned JSON and the stored columns are
 * covered. Raw SQL also seeds rows the methods never write, and alters rows to prove the audit
 * checks. Dispose closes the connection before deleting the folder so the database file is
 * released first.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using ArcAir.BusinessLogic;
using ArcAir.Common;
using ArcAir.DatabaseLayer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ArcAir.Tests
{
    // The template path list and ResetFactorySettings use the working-folder settings file of the machine.
    [Collection("Global")]
    public class DataAccessTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirDa" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DatabaseConnection connection = new DatabaseConnection();
        private readonly DataAccess data;

        // As MainWindow joins them: one connection, DatabaseService.OpenDb on it, DataAccess over it.
        public DataAccessTests()
        {
            var service = new DatabaseService(connection);
            // Puts the temporary file in the path list; OpenDb with an empty path then opens that
            // listed file, creating the template when it does not exist yet.
            service.SaveDatabasePaths(Path.Combine(dir, "t.sqlite"));
            service.OpenDb(string.Empty, true);
            data = new DataAccess(connection);
        }

        public void Dispose()
        {
            connection.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs SQL straight on the shared connection, to seed tables the access layer does not
        /// fill or to change a stored row behind its back.
        /// </summary>
        private void Sql(string sql) => new SQLiteCommand(sql, connection.SqliteConnection).ExecuteNonQuery();

        [Fact]
        public void ConfigurationValuesAreStored()
        {
            data.SaveVersion("2.1.0");
            data.SaveLang("de-de");
            data.SaveSensorPwd("first");
            // A second save shifts the first password into PreviousSensorPassword1; both are
            // stored encrypted, hence DecryptAes on read.
            data.SaveSensorPwd("second");
            data.SaveAutomaticReportSigning(true);
            data.UpdateDefaultExportPath(dir);

            var configuration = connection.LoadConfiguration();
            Assert.Equal("2.1.0", configuration.Version);
            Assert.Equal("de-de", connection.LoadLanguageConfiguration());
            Assert.Equal("second", Arc.Common.Util.EncryptAndDecrypt.DecryptAes(configuration.SensorPassword));
            Assert.Equal("first", Arc.Common.Util.EncryptAndDecrypt.DecryptAes(configuration.PreviousSensorPassword1));
            Assert.True(data.FetchAutomaticReportSigning());
            Assert.Equal(dir, data.GetDefaultExportPath());
            Assert.Equal(0, data.LoadRemainingTime());
        }

        [Fact]
        public void UsersRolesAndPasswordSettings()
        {
            Assert.False(data.HasUsers()); // only the default user (and the service user, which LoadUsers leaves out)
            // Rights rows are id and name; the role below asks for rights 2 and 4, and only 2 gets
            // a row here.
            Sql("INSERT INTO Rights VALUES (1, 'Reports'), (2, 'Users')");
            var roleId = Guid.NewGuid();
            Assert.True(data.SaveRole($"{{\"id\":\"{roleId}\",\"name\":\"Admin\",\"rights\":[{{\"id\":2}},{{\"id\":4}}]}}"));
            data.SaveProcess("{\"id\":\"" + Guid.NewGuid() + "\",\"name\":\"P1\",\"sensors\":[]}");
            // The process is loaded back so its full JSON, id included, can be embedded in the
            // user that refers to it.
            var process = JArray.Parse(data.LoadProcesses())[0];

            // Without an id SaveUser creates the user and returns it with a newly made id.
            var saved = JObject.Parse(data.SaveUser($"{{\"name\":\"anna\",\"roleId\":\"{roleId}\",\"isActive\":true,\"password\":\"p\",\"processes\":[{process}]}}"));
            Assert.NotEqual(Guid.Empty, (Guid)saved["id"]);
            Assert.True(data.HasUsers());
            var anna = JArray.Parse(data.LoadAllUsers()).Single(u => (string)u["name"] == "anna");
            Assert.Equal("P1", (string)anna["processes"][0]["name"]);
            data.SaveUser($"{{\"id\":\"{saved["id"]}\",\"name\":\"anna\"}}"); // sent without password: the stored one stays
            Assert.Equal("p", (string)JArray.Parse(data.LoadAllUsers()).Single(u => (string)u["name"] == "anna")["password"]);
            Assert.Equal(2, JArray.Parse(data.LoadRights()).Count);
            var rights = JArray.Parse(data.LoadRoles())[0]["rights"];
            Assert.Equal(new[] { 2, 4 }, rights.Select(r => (int)r["id"])); // right 4 is not in Rights, as none is on a new template
            // The role's rights keep the saved order, and right 2 takes its name from the Rights
            // row seeded above.
            Assert.Equal("Users", (string)rights[0]["name"]);
            Assert.True(data.DeleteRole(roleId.ToString()));
            Assert.Equal("[]", data.LoadRoles());

            data.UpdateSecuritySettings("{\"passwordLevelLength\":8,\"passwordExpirationUnit\":\"Day\"}");
            Assert.Equal(8, (int)JObject.Parse(data.FetchPasswordSettings())["passwordLevelLength"]);
            data.UpdateSecuritySettings("not json"); // falls back to the defaults of the model, stored whole
            // The earlier 8 does not survive the fallback: passwordLevelLength comes back as JSON
            // null.
            Assert.Equal(JTokenType.Null, JObject.Parse(data.FetchPasswordSettings())["passwordLevelLength"].Type);
            data.SavePasswordHistory($"{{\"userId\":\"{saved["id"]}\",\"password\":\"h\",\"salt\":\"s\"}}");
            Assert.Equal("h", (string)JArray.Parse(data.FetchPasswordHistory((string)saved["id"])).Single()["password"]);
        }

        [Fact]
        public void ProcessesSensorsAndMeasuringPoints()
        {
            // Pmc1Value is stored as text and AxisOptions as a JSON string; the loaded sensor must
            // turn them into the float 1.5 and an object whose pmc1MinValueY is 2.
            Sql("INSERT INTO Sensor (Guid, SensorId, MeasuringPoint, Pmc1Value, AxisOptions) VALUES ('s1', '1234', 'MP1', '1.5', '{\"pmc1MinValueY\":2}')");
            var processId = Guid.NewGuid().ToString();
            // The process names its sensor only by guid; LoadProcesses fills in the other fields
            // from the Sensor row.
            data.SaveProcess($"{{\"id\":\"{processId}\",\"name\":\"P1\",\"sensors\":[{{\"guid\":\"s1\"}}]}}");

            var sensor = JArray.Parse(data.LoadProcesses())[0]["sensors"].Single();
            Assert.Equal(1.5f, (float)sensor["pmc1Value"]);
            Assert.Equal(2f, (float)sensor["axisOptions"]["pmc1MinValueY"]);
            Assert.Equal("P1", (string)JArray.Parse(data.GetAttachedProcesses("s1")).Single()["name"]);

            data.UpdateMeasuringPoint("s1", "MP2");
            Assert.False(data.IsMeasuringPointExisting("MP1"));
            Assert.True(data.IsMeasuringPointExisting("MP2"));
            Assert.True(data.DeleteSensor("MP2"));
            // DeleteSensor goes by measuring point name and is true only when a row was removed,
            // so a repeat is false.
            Assert.False(data.DeleteSensor("MP2"));
            Assert.False(data.IsMeasuringPointExisting("MP2"));
            // The process survives, but its sensor list no longer holds the deleted sensor.
            Assert.Empty(JArray.Parse(data.LoadProcesses())[0]["sensors"]);

            data.DeleteProcess(processId);
            Assert.Equal("[]", data.GetAttachedProcesses("s1"));
        }

        [Fact]
        public void ReportsAreStoredWithRegisterDataApprovedAndTransferred()
        {
            const string report = "{\"reportType\":3,\"timestamp\":\"2026-01-02T03:04:05\",\"sensorId\":\"1234\",\"printed\":false}";
            // The register value comes as a hex string and is stored as raw bytes: 0A1F becomes
            // the two bytes 0x0A and 0x1F. SaveReport returns the new row id as a string.
            var id = data.SaveReport(report, "[{\"registerData\":{\"register\":3114,\"dataSource\":1,\"subValidationNumber\":0,\"validationNumber\":2,\"value\":\"0A1F\"}}]");
            Assert.Equal(new byte[] { 0x0A, 0x1F }, (byte[])new SQLiteCommand("SELECT Value FROM ReportData WHERE ReportId = " + id, connection.SqliteConnection).ExecuteScalar());

            var userId = Guid.NewGuid();
            // Approval takes the numeric id and a user JSON, whose id is stored as approvedBy
            // along with an approval time.
            data.ApproveReportBy(long.Parse(id), $"{{\"id\":\"{userId}\"}}");
            var stored = JArray.Parse(data.LoadReports());
            // Here the checked-reports list matches the full list, so both hold the approved
            // report.
            Assert.Equal(data.LoadCheckedReports(), data.LoadReports());
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), (DateTime)stored[0]["timestamp"]);
            Assert.Equal(userId.ToString(), (string)stored[0]["approvedBy"]);
            Assert.NotNull((DateTime?)stored[0]["approveTimeStamp"]);

            data.ReportsTransferSuccess();
            // A list report keeps its hint text in ReportListInfos under the returned report id.
            var listId = data.SaveListReport("{\"reportType\":8}", "{\"currentList\":\"[]\",\"hintText\":\"h\",\"reportType\":8}");
            Assert.Equal("h", new SQLiteCommand("SELECT HintText FROM ReportListInfos WHERE ReportId = " + listId, connection.SqliteConnection).ExecuteScalar());
            data.SaveReport(report, "[]");
            data.ReportsTransferError(); // only the device report saved since the last success goes; the list report is no transfer
            // The third report, saved after the success mark, is gone; the first two remain in the
            // order they were saved.
            Assert.Equal(new[] { id, listId }, JArray.Parse(data.LoadReports()).Select(r => (string)r["id"]));
            Assert.Equal("true", data.DeleteReports($"[\"{id}\"]"));
            Assert.Equal(new[] { listId }, JArray.Parse(data.LoadReports()).Select(r => (string)r["id"]));

            data.SaveReportSettings("{\"companyName\":\"ACME\",\"city\":\"Bern\"}");
            Assert.Equal("Bern", (string)JObject.Parse(data.LoadReportSettings())["city"]);
        }

        [Fact]
        public void ProfilesAndSettings()
        {
            var profile = JObject.Parse(data.SaveConfigurationProfile("{\"name\":\"A\",\"profile\":\"{}\"}"));
            // With the returned id the same profile is updated, so one profile remains and it
            // carries the new name.
            data.SaveConfigurationProfile($"{{\"id\":\"{profile["id"]}\",\"name\":\"B\",\"profile\":\"{{}}\"}}");
            Assert.Equal("B", (string)JArray.Parse(data.LoadConfigProfiles()).Single()["name"]);
            Assert.True(data.DeleteConfigurationProfile((string)profile["id"]));
            Assert.False(data.DeleteConfigurationProfile((string)profile["id"]));

            Assert.Null(data.LoadDefaultSettings("chart"));
            Assert.True(data.SaveDefaultSettings("chart", "{\"a\":1}"));
            Assert.True(data.SaveDefaultSettings("chart", "{\"a\":2}"));
            Assert.Equal("{\"a\":2}", data.LoadDefaultSettings("chart"));
        }

        [Fact]
        public void AuditTrailChecksumsAndSynchronisations()
        {
            var id = Guid.NewGuid();
            // detailInfo is a JSON string inside the event, escaped twice here; the trail later
            // lifts its measuringPoint into the row. The Z suffix makes the timestamp come back as
            // UTC.
            Assert.True(data.SaveEventLog($"{{\"id\":\"{id}\",\"timestamp\":\"2026-01-02T03:04:05.123Z\",\"eventName\":\"Login\",\"userId\":\"DefaultUser\",\"detailInfo\":\"{{\\\"measuringPoint\\\":\\\"MP1\\\"}}\"}}"));
            Assert.False(data.SaveEventLog("{bad"));
            Assert.True(data.SaveAuditTrails($"[{{\"id\":\"{Guid.NewGuid()}\",\"timestamp\":\"2026-01-03T00:00:00\",\"eventName\":\"Sync\"}}]"));

            var trail = JArray.Parse(data.LoadAuditTrail());
            // Each row carries an isValid flag, both true while nothing stored has been changed.
            Assert.Equal(new[] { true, true }, trail.Select(e => (bool)e["isValid"]));
            Assert.Equal("DefaultUser", (string)trail[0]["userName"]);
            Assert.Equal("MP1", (string)trail[0]["measuringPoint"]);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)trail[0]["timestamp"]).Kind);

            Sql($"UPDATE EventLog SET Comment = 'changed' WHERE Id = '{id}'");
            // Changing only the Comment column turns that row invalid while the untouched row
            // stays valid, so Comment is part of what is checked.
            Assert.Equal(new[] { false, true }, JArray.Parse(data.LoadAuditTrail()).Select(e => (bool)e["isValid"]));

            data.UpdateGeneralInfo("{\"logLastSyncTime\":\"2026-02-03T04:05:06\"}");
            Assert.Equal(new DateTime(2026, 2, 3, 4, 5, 6), (DateTime)JObject.Parse(data.GetGeneralInfo())["logLastSyncTime"]);
            data.UpdateLastDeviceSynchronizations("{\"deviceId\":\"D1\",\"deviceName\":\"A\",\"lastAuditTrailSyncTime\":\"2026-01-01T00:00:00\"}");
            data.UpdateLastDeviceSynchronizations("{\"deviceId\":\"D1\",\"deviceName\":\"B\",\"lastAuditTrailSyncTime\":\"2026-01-01T00:00:00\"}");
            // A second update for the same device id replaces its row rather than adding one, so
            // only the name B is left.
            Assert.Equal("B", (string)JArray.Parse(data.GetLastDeviceSynchronizations("D1")).Single()["deviceName"]);
        }

        [Fact]
        public void WeldetixLicencesAndCalibrationFiles()
        {
            data.SaveActiveWeldetixLicence("[{\"licenceId\":1,\"rawSensorId\":\"own\"},{\"licenceId\":2,\"rawSensorId\":\"other\",\"licenceType\":\"FScan\"}]");
            // Only licences of other sensors are available: asking for own returns the single
            // licence of other, with its licence type.
            var available = JArray.Parse(data.GetAvailableWeldetixSensors("own")).Single();
            Assert.Equal("FScan", (string)available["licenceType"]);
            data.RemoveTransferredWeldetixLicenceBy(available.ToString());
            // After removing that licence, by the same JSON it was returned as, nothing is
            // available.
            Assert.Equal("[]", data.GetAvailableWeldetixSensors("own"));
            // A licence file holds Key: value lines; Id becomes sensorId, Key becomes licenceKey,
            // and Transfer Transferable becomes isTransfer true.
            File.WriteAllLines(Path.Combine(dir, "lic.txt"), new[] { "Sensor: W", "Id: 1234", "Licence: FScan", "Key: K1", "Transfer: Transferable" });
            var licence = JObject.Parse(data.GetWeldetixLicencesFileData(Path.Combine(dir, "lic.txt")));
            Assert.Equal(("1234", "K1", true), ((string)licence["sensorId"], (string)licence["licenceKey"], (bool)licence["isTransfer"]));
            Assert.Null(data.GetWeldetixLicencesFileData(Path.Combine(dir, "missing.txt")));

            // Header lines start with #, values use decimal commas separated by spaces, and the
            // line after each section header is not read as values: Gcal has x there and still
            // yields two points.
            string[] file = { "#Sensor: Weldetix 1234", "", "#Factor: 1,5", "", "#Ccal [pF]", "10 kHz 20 kHz", "1,1 1,2", "2,1 2,2", "", "#Gcal [uS]", "x", "3,1 3,2", "4,1 4,2" };
            var path = Path.Combine(dir, "cal.txt");
            File.WriteAllLines(path, file);
            var parsed = JObject.Parse(data.GetWeldetixCalibrationFileData(path, "{\"kHz\":\"12\"}"));
            Assert.Equal("1234", (string)parsed["_sensorId"]);
            Assert.Equal(1.5f, (float)parsed["_probeFactor"]);
            // The second Gcal row 4,1 4,2 becomes the second calibration point, and its second
            // frequency holds 4.2.
            Assert.Equal(4.2f, (float)parsed["_calibrationPoints"][1]["_frequencyDependentValues"][1]["_gcalValue"]);

            // Saving writes the sensor id as file name, here 1234.csv, with semicolons, dot
            // decimals and a semicolon after every value; both sections get the frequency row even
            // though the input Gcal section had x there.
            Assert.True(data.SaveWeldetixCalibrationFile(parsed.ToString(), dir));
            var saved = File.ReadAllLines(Path.Combine(dir, "1234.csv"));
            Assert.Equal(new[] { "#Weldetix;1234", "", "#Condensator_Factor;1.5" }, saved.Take(3));
            Assert.Equal(new[] { "10 kHz;20 kHz;", "1.1;1.2;", "2.1;2.2;", "10 kHz;20 kHz;", "3.1;3.2;", "4.1;4.2;" }, saved.Where(l => l.Length > 0 && l[0] != '#'));
            parsed["_sensorId"] = "../escape";
            // A sensor id with a parent-folder segment makes the save return false.
            Assert.False(data.SaveWeldetixCalibrationFile(parsed.ToString(), dir));

            file[7] = "2,1"; // one value for two frequencies
            File.WriteAllLines(path, file);
            Assert.Equal("MessageBox.FilesystemError.FileReadException.Message", data.GetWeldetixCalibrationFileData(path, "{\"kHz\":\"12\"}"));
            file[7] = "2,1 abc";
            File.WriteAllLines(path, file);
            Assert.ThrowsAny<Newtonsoft.Json.JsonReaderException>(() => JToken.Parse(data.GetWeldetixCalibrationFileData(path, "{\"kHz\":\"12\"}"))); // an error message in place of JSON

            // The config files ship beside the program, which reads them from ..\Program\conf.
            var program = Directory.CreateDirectory(Path.Combine(dir, "Program", "conf")).Parent.FullName;
            // Copies every file shipped in the test output's conf folder into the temporary
            // Program\conf.
            foreach (var json in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "conf")))
            {
                File.Copy(json, Path.Combine(program, "conf", Path.GetFileName(json)));
            }

            var cwd = Directory.GetCurrentDirectory();
            try
            {
                // With the Program folder as working directory, ..\Program\conf resolves back to
                // the copied conf folder; finally restores the old directory for the other tests.
                Directory.SetCurrentDirectory(program);
                Assert.True((bool)JObject.Parse(data.GetWeldetixVerificationTestConfig())["conductivityValidation"]);
                Assert.Equal(1, (int)JObject.Parse(data.GetWeldetixCalibrationConfig())["generations"][0]["steps"][0]["stepNumber"]);
                File.WriteAllText(Path.Combine(program, "conf", "WeldetixCalibrationConfig.json"), "{\"generations\":[],\"extra\":1}");
                // A config of another shape, an empty generations list with an unknown extra
                // property, makes the getter return null.
                Assert.Null(data.GetWeldetixCalibrationConfig());
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void WiredSettingsDevicesAndFactoryReset()
        {
            // Before any save the defaults baudrate 1, parity 0 and stopbits 1 are returned as
            // compact JSON.
            Assert.Equal("{\"baudrate\":1,\"parity\":0,\"stopbits\":1}", data.GetWiredConnectionSettings());
            Assert.True(data.SaveWiredConnectionSettings("{\"baudrate\":4,\"parity\":2,\"stopbits\":0}"));
            Assert.Equal("{\"baudrate\":4,\"parity\":2,\"stopbits\":0}", data.GetWiredConnectionSettings());
            Assert.True(data.SaveRs485Devices("[{\"manufacturerName\":\"FTDI\",\"isDefault\":true},{\"id\":7,\"manufacturerName\":\"Prolific\"}]"));
            // Saving the loaded list back, now with stored ids, keeps two devices rather than
            // adding copies.
            Assert.True(data.SaveRs485Devices(data.LoadRs485Devices()));
            Assert.Equal(new[] { "FTDI", "Prolific" }, JArray.Parse(data.LoadRs485Devices()).Select(d => (string)d["manufacturerName"]));

            // A first start: no settings file yet, DatabaseService writes it (the helper forgets the one it had open).
            File.Delete(WorkingFolderSettings.SettingsFile);
            typeof(ConfigurationFileHelper).GetField("configuration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ConfigurationFileHelper.Instance, null);
            new DatabaseService(connection);
            data.SaveLang("de-de");
            data.SaveUserSettings("u1", "chart", "x");
            data.UpdateAutoLogoutSettings("{\"isAutoLogoutEnabled\":true,\"autoLogoutMinutes\":5}");

            // The user id goes in as a JSON string, quotes included; the reply is JSON, checked
            // below along with each setting the reset put back.
            var reset = JObject.Parse(data.ResetFactorySettings("\"u1\""));
            Assert.Equal("en-us", connection.LoadLanguageConfiguration());
            Assert.Equal(string.Empty, (string)reset["sensorPassword"]);
            Assert.True((bool)reset["wiredConnectionSettings"]);
            Assert.Equal("{\"baudrate\":1,\"parity\":0,\"stopbits\":1}", data.GetWiredConnectionSettings());
            Assert.Equal(10, (int)JObject.Parse(data.GetAutoLogoutSettings())["autoLogoutMinutes"]);
            Assert.Null(data.LoadUserSettings("u1", "chart"));
            Assert.Contains("key=\"ElectronicReportSigningEnabled\" value=\"True\"", File.ReadAllText(WorkingFolderSettings.SettingsFile));
        }
    }
}
