/*
 * Builds each report the way the application does. A temporary SQLite database is opened through
 * DatabaseService on one DatabaseConnection. Reports and list reports are stored through
 * DataAccess, and unit maps are stored and loaded through PdfReportFunctions.
 * ReportPrint.FillValidations then turns the stored report into a Validation. Reg and Save
 * assemble the JSON that SaveReport takes, one register entry per value, and Fill loads one report
 * back by the id SaveReport returned. The tests check the display strings the fill produces, and
 * the last test checks that every report template loads and binds only to existing Validation
 * properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ArcAir.BusinessLogic;
using ArcAir.BusinessLogic.Reports;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.DatabaseLayer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ArcAir.Tests
{
    // Stored reports on a template, as MainWindow joins them: DatabaseService.OpenDb on the one connection,
    // DataAccess and PdfReportFunctions over it. The filling is what ReportPrint and WindowReportView run
    // before the (WPF) rendering.
    [Collection("Global")]
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Stored as the userId of every report that Save writes.
        /// </summary>
        private const string DefaultUser = "00000000-0000-0000-0000-000000000001";
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirRp" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DatabaseConnection connection = new DatabaseConnection();
        private readonly DataAccess data;
        private readonly PdfReportFunctions reports;

        public ReportTests()
        {
            var service = new DatabaseService(connection);
            // The database path is saved before OpenDb opens that file; DataAccess and
            // PdfReportFunctions then share the opened connection.
            service.SaveDatabasePaths(Path.Combine(dir, "t.sqlite"));
            service.OpenDb(string.Empty, true);
            data = new DataAccess(connection);
            reports = new PdfReportFunctions(connection);
        }

        public void Dispose()
        {
            // The connection is closed first because the database file inside the folder cannot be
            // deleted while it is open.
            connection.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Doubled braces are literal braces, so Reg(4102, 0, "00000004") yields
        /// {"registerData":{"register":4102,"dataSource":0,"subValidationNumber":0,"validationNumber":1,"value":"00000004"}}.
        /// The sub number tells repeated entries of one register and source apart, as the two
        /// verification runs and the two comm-test rows need.
        /// </summary>
        private static string Reg(int register, int source, string hex, int sub = 0) =>
            $"{{\"registerData\":{{\"register\":{register},\"dataSource\":{source},\"subValidationNumber\":{sub},\"validationNumber\":1,\"value\":\"{hex}\"}}}}";

        /// <summary>
        /// The sensor id is S- plus the report type, so reports of one type share it and, with it,
        /// their unit maps. extra is pasted before the closing brace and must begin with a comma.
        /// SaveReport returns the id that Fill looks up.
        /// </summary>
        private string Save(int type, string sensorType, string extra, params string[] registers) =>
            data.SaveReport($"{{\"reportType\":{type},\"timestamp\":\"2026-01-02T03:04:05\",\"userId\":\"{DefaultUser}\",\"sensorId\":\"S-{type}\",\"sensorType\":\"{sensorType}\"{extra}}}",
                "[" + string.Join(",", registers) + "]");

        /// <summary>
        /// Single fails the test unless exactly one Validation comes back for the id.
        /// </summary>
        private Validation Fill(string id) => ReportPrint.FillValidations(connection, connection.LoadValidationList(new List<string> { id })).Single();

        [Fact]
        public void UnitMapsAreSavedPerSensorAndLoadedForItsReports()
        {
            var id = Save(7, "UNI4711", "");
            var other = Save(4, "UNI4711", "");
            // Both saves target sensor S-7, and the load returns only the second map, so a new map
            // replaces the earlier one for that sensor.
            Assert.Equal("true", reports.SaveReportUnitMaps("[{\"sensorId\":\"S-7\",\"sensorType\":\"UNI\",\"measuringPoint\":\"MP\",\"unitMap\":\"{\\\"12\\\":\\\"g/l\\\"}\"}]"));
            Assert.Equal("true", reports.SaveReportUnitMaps("[{\"sensorId\":\"S-7\",\"sensorType\":\"UNI\",\"measuringPoint\":\"MP\",\"unitMap\":\"{\\\"12\\\":\\\"mg/l\\\"}\"}]"));

            var maps = JArray.Parse(reports.LoadReportUnitMaps($"[\"{id}\"]"));
            Assert.Equal("{\"12\":\"mg/l\"}", (string)maps.Single()["unitMap"]);
            // The type-4 report has sensor id S-4, for which no map was saved, so the result is an
            // empty array.
            Assert.Equal("[]", reports.LoadReportUnitMaps($"[\"{other}\"]"));
        }

        [Fact]
        public void ConfigurationReportIsFilledFromItsRegisters()
        {
            var id = Save(7, "UNI4711", "",
                Reg(1032, 0, "554E493437313100"),        // sensor type text "UNI4711"
                Reg(1280, 0, "54616E6B203700"),          // sensor text "Tank 7"
                Reg(1280, 1, "5665722041"),              // handheld text "Ver A" at the same register
                Reg(Register.Hmg1MeasurementValueAndLimits, 0, "0000000C40E800000000000000"), // unit id 12, value 7.25, status word at 9
                Reg(4102, 0, "00000004"),                // baud rate code
                Reg(1286, 1, "00000001"),                // verification status
                Reg(1286, 1, "00000000", 1),             // verification 2 failed
                Reg(1025, 0, "00010000"),                // one analog output: comm test rows at 1027 (fixed), 1029 (measured), 1031 (tolerance)
                Reg(1027, 0, "41400000"), Reg(1029, 0, "41400000"), Reg(1031, 0, "00000000"), // row 1: 12 measured 12, passed
                Reg(1027, 0, "41400000", 1), Reg(1029, 0, "41500000", 1), Reg(1031, 0, "00000000", 1), // row 2: 12 measured 13, failed
                Reg(Register.SensorParameter9, 0, "0000000D00000005")); // parameter 9: unit id 13 ("#"), value 5
            // This is also a type-7 report, so it shares sensor id S-7 and, with it, the map saved
            // next.
            var arcWi = Save(7, "AWI12345", "", Reg(40998, 0, "0000000C")); // first cell-density standard unit: id 12
            // This map has no sensor type or measuring point; it still reaches both reports
            // through their sensor id.
            reports.SaveReportUnitMaps("[{\"sensorId\":\"S-7\",\"unitMap\":\"{\\\"12\\\":\\\"mg/l\\\",\\\"13\\\":\\\"#\\\"}\"}]");

            var validation = Fill(id);
            Assert.Equal("Universal", validation.SensorTypeDisp);
            Assert.Equal("UNI4711", validation.SensorData[7]);
            Assert.Equal("Tank 7", validation.SensorData[1]);
            Assert.Equal("Ver A", validation.VerificationData1[0]);
            // The value and the unit id come from the same register; id 12 maps to mg/l, giving
            // 7.25 mg/l.
            Assert.Equal("7.25 mg/l", validation.MeasurementData[0]);
            // The stored code 4 is shown as the rate 19200.
            Assert.Equal("19200", validation.DigiCommData[1]);
            Assert.Equal("Passed", validation.VerificationData1[8]);
            Assert.Equal("Failed", validation.VerificationData2[8]);
            // The result cells of comm-test rows 1 and 2 are at 3 and 7: row 1 matches 12 exactly,
            // while row 2 measures 13 with zero tolerance.
            Assert.Equal(new[] { "Passed", "Failed" }, new[] { validation.CommTestData[3], validation.CommTestData[7] });
            Assert.Equal("5", validation.Parameter[8]);
            // The AWI report stores only a unit id, so the cell holds the unit with an empty value
            // before it.
            Assert.Equal(" mg/l", Fill(arcWi).CellDensityData[37]);
            Assert.Equal(ReportHelper.MissingRegisterDisplay, validation.SensorData[0]); // register 1288 was not stored
        }

        [Fact]
        public void ListReportsAreFilledFromTheirStoredList()
        {
            // currentList is itself a JSON string inside the list JSON, hence the escaped quotes.
            var users = data.SaveListReport("{\"reportType\":8}", "{\"currentList\":\"[{\\\"name\\\":\\\"Ann\\\",\\\"processes\\\":[]}]\",\"hintText\":\"\"}");
            // The page sends the audit trail it loaded; a stored event names its user.
            data.SaveEventLog($"{{\"id\":\"{Guid.NewGuid()}\",\"timestamp\":\"2026-01-02T03:04:05Z\",\"eventName\":\"Login\",\"userId\":\"DefaultUser\"}}");
            var trail = data.LoadAuditTrail();
            // The loaded trail is stored unchanged as the events report's currentList.
            var events = data.SaveListReport("{\"reportType\":9}", new JObject { ["currentList"] = trail, ["hintText"] = "h" }.ToString());

            Assert.Single(Fill(users).ReportList);
            var user = connection.LoadAllUsers().Single(u => u.Name == "DefaultUser");
            user.IsActive = false; // a deactivated user's events still name the user
            connection.SaveUser(user);
            var auditTrail = Fill(events);
            Assert.Equal("h", auditTrail.AuditTrailHint);
            Assert.Equal("DefaultUser", (string)JArray.Parse(trail).Single()["userName"]);
            // The filled list holds ReportEventLog entries, so the cast reaches the resolved user
            // name.
            Assert.Equal("DefaultUser", ((Models.AuditTrail.ReportEventLog)auditTrail.ReportList.Single()).UserName);
        }

        [Fact]
        public void OfflineCorrelationStatusesComeFromStatusBits()
        {
            // Consecutive correlation points lie this many registers apart: point 2 sits at the
            // status register plus the offset, and point 3 at twice the offset.
            var offset = Register.OfflineCorrelationPointOffset;
            // Here the unit map travels inside the report JSON itself and maps unit id 12 to %.
            var id = Save((int)Validation.ValidationType.OfflineCorrelation, "OD6123", ",\"unitMap\":\"{\\\"12\\\":\\\"%\\\"}\"",
                Reg(Register.OfflineCorrelationPointStatus, 0, "70000000"),              // active, initialized, assigned
                Reg(Register.OfflineCorrelationPointStatus + offset, 0, "10080000"),     // active with temperature too high
                Reg(Register.OfflineCorrelationPointStatus + offset * 2, 0, "00000000"), // inactive
                Reg(Register.OfflineCorrelationTransmissionValue, 0, "000000000000000C3FC00000"));

            var validation = Fill(id);
            Assert.Equal("OfflineCorrelationStatusTextAssigned", validation.CorrelationPoint1[0]);
            Assert.Equal("OfflineCorrelationStatusTextFailed", validation.CorrelationPoint2[0]);
            // Each set status bit adds its text, and the texts are joined with an HTML line break.
            Assert.Equal("TemperatureTooHighText</br>OfflineCorrelationStatusActiveText", validation.CorrelationPoint2[1]);
            Assert.Equal("OfflineCorrelationStatusTextInactive", validation.CorrelationPoint3[0]);
            // Point 1's transmission value is shown with unit id 12 mapped to %.
            Assert.Equal("1.5 %", validation.CorrelationPoint1[2]);
            // Point 2's failed status sets this flag.
            Assert.True(validation.HasFailedCorrelation);
            Assert.Equal("5", validation.CorrelationPointsCount); // points 4-6 have no register: "---" counts as active
        }

        [Fact]
        public void EveryTemplateNameExistsAndBindsValidationProperties()
        {
            // Six report types times nine sensor codes times single-use off and on gives 108
            // template lookups.
            var types = new[] { Validation.ValidationType.Configuration, Validation.ValidationType.Communication, Validation.ValidationType.OfflineCorrelation,
                Validation.ValidationType.ArcWiCalibration, Validation.ValidationType.UserList, Validation.ValidationType.AuditTrail };
            var codes = new[] { "---", Validation.ArcWi1InVitro, Validation.Hammi2Co2, Validation.Hammi2X, Validation.HammiX, Validation.Universal,
                Validation.UniversalMix, Validation.UniversalGMP, Validation.OD600 };
            foreach (var type in types)
            foreach (var code in codes)
            foreach (var singleUse in new[] { false, true })
            {
                // Real codes get the suffix 12 to form a full sensor type; the placeholder --- is
                // passed as it is.
                var path = ReportFunctions.Instance.GetReportTemplatePath(new Validation(code == "---" ? code : code + "12") { ReportType = type, IsSingleUse = singleUse });
                var document = XDocument.Load(path);
                Assert.Equal(Constant.DynamicPageNamespace, document.Root.Name.NamespaceName);
                // Each markup field must start with the name of a Validation property, so a
                // template bound to a renamed or removed property fails here.
                foreach (Match field in Regex.Matches(document.ToString(), Constant.MarkupFullSchema))
                {
                    Assert.NotNull(typeof(Validation).GetProperty(Regex.Match(field.Value, @"^\w+").Value));
                }
            }
        }
    }
}
