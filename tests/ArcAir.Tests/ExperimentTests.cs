/*
 * Drives ExperimentAccess end to end against a SQLite database file created in a temporary folder
 * per test instance, then reads the exported workbook back with the Open XML SDK to check its
 * cells. The constructor opens the database, and Dispose closes it and deletes the folder, so each
 * fact works on its own file. The first fact takes one experiment through its whole life in a
 * fixed order: sensors go straight into the Sensor table, then the experiment, start data,
 * measurements, events and notes are saved, loaded, listed, exported and deleted. Each step relies
 * on rows the earlier steps wrote. The second fact checks that an id never saved yields empty
 * results and an export error.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using ArcAir.BusinessLogic;
using ArcAir.DatabaseLayer;
using ArcAir.DatabaseLayer.DatabaseAccess;
using ArcAir.Models;
using CefSharp;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ArcAir.Tests
{
    // The bound "ExperimentAccess" on a template opened as MainWindow opens it.
    [Collection("Global")]
    public class ExperimentTests : IDisposable
    {
        /// <summary>
        /// xUnit runs each test on a new instance of the class, so this field gives every fact its
        /// own folder named with a fresh guid, and the database file is created there.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirExp" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DatabaseConnection connection = new DatabaseConnection();
        private readonly ExperimentAccess access;

        /// <summary>
        /// One DatabaseConnection is shared: DatabaseService points it at template.sqlite and opens
        /// it, and ExperimentAccess then uses it. As a result, access calls and the raw
        /// SQLiteCommands in the tests all act on the same open database.
        /// </summary>
        public ExperimentTests()
        {
            var service = new DatabaseService(connection);
            service.SaveDatabasePaths(Path.Combine(dir, "template.sqlite"));
            service.OpenDb(string.Empty, true);
            access = new ExperimentAccess(connection);
        }

        /// <summary>
        /// The connection is closed and the SQLite pools cleared first, so that no pooled handle
        /// keeps the database file open during the recursive delete.
        /// </summary>
        public void Dispose()
        {
            connection.Close();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Records every argument the export passes to its callback and always answers with
        /// success, so the test can look for a progress value afterwards.
        /// </summary>
        private sealed class Progress : IJavascriptCallback
        {
            public List<object> Values { get; } = new List<object>();
            public bool IsDisposed => false;
            public bool CanExecute => true;
            public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
            {
                Values.AddRange(parms);
                return Task.FromResult(new JavascriptResponse { Success = true });
            }
            public void Dispose() { }
        }

        /// <summary>
        /// Single throws unless exactly one sheet has this name. Each row becomes the texts of the
        /// cells present in its XML, so an omitted cell shifts later values left and array
        /// positions need not match column letters; a cell without a value gives null.
        /// </summary>
        private static List<string[]> Rows(SpreadsheetDocument document, string sheetName)
        {
            var sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().Single(s => s.Name == sheetName);
            var part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
            return part.Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text).ToArray()).ToList();
        }

        [Fact]
        public async Task ExperimentIsCreatedFilledListedExportedAndDeleted()
        {
            string weldetix = Guid.NewGuid().ToString(), glucose = Guid.NewGuid().ToString(), id = Guid.NewGuid().ToString();
            // The sensor registry is the page's (written through DbConnectionService).
            foreach (var (guid, mp, type) in new[] { (weldetix, "MP1", "Weldetix"), (glucose, "MP2", "Glucose") })
            {
                // The Pmc1Max of 100 written here is what the listing later reports as 100f for
                // the Weldetix sensor.
                var insert = new SQLiteCommand("INSERT INTO Sensor (Guid, MeasuringPoint, Pmc1Name, Pmc1Max) VALUES (@g, @m, @t, 100)", connection.SqliteConnection);
                insert.Parameters.AddWithValue("@g", guid); insert.Parameters.AddWithValue("@m", mp); insert.Parameters.AddWithValue("@t", type);
                insert.ExecuteNonQuery();
            }

            // SensorOrder gives glucose position 1 and weldetix position 2, the reverse of the
            // Sensors list. The listing assertions rely on this to show ordering by position.
            Assert.True(await access.SaveExperimentAsync(JsonConvert.SerializeObject(new Experiment
            {
                Id = Guid.Parse(id), Name = "Run 1", BatchName = "Batch 7", SamplingTime = 5, StartDate = new DateTime(2026, 1, 2, 10, 0, 0),
                Active = true, ExportPath = dir, Comment = "first",
                Sensors = new List<Sensor> { new Sensor { Guid = weldetix }, new Sensor { Guid = glucose } },
                SensorOrder = new List<SensorPosition> { new SensorPosition { Position = 2, Guid = weldetix }, new SensorPosition { Position = 1, Guid = glucose } },
            })));
            await access.SaveExperimentStartExtraDataAsync(JsonConvert.SerializeObject(new ExperimentStartExtraData
            {
                ExperimentId = id, Guid = weldetix, SerialNumber = "SN-42", Offset = 0.5f, FcValue = 0.85f, FcUnit = "MHz", SensorType = FileLayer.Excel.SensorType.WeldetixSensor,
            }));
            var extra = (await access.GetExperimentStartExtraDataAsync(id, weldetix)).Single();
            Assert.Equal(("SN-42", 0.85f), (extra.SerialNumber, extra.FcValue));

            // One timestamp carries both sensors: sensor 1 is Weldetix with four frequency-scan
            // points, and sensor 2 is Glucose. There is one event per sensor, both in the same
            // second.
            var record = new ExperimentData
            {
                ExperimentId = Guid.Parse(id), Timestamp = "2026-01-02 10:00:05",
                MeasuringPointSensor1 = "MP1", GuidSensor1 = weldetix, Pmc1NameSensor1 = "Weldetix", Pmc1ValueSensor1 = 1.5f, TemperatureSensor1 = 36.8f,
                WeldetixDataSensor1 = new WeldetixData
                {
                    FrequencyUnit = "kHz",
                    MeasurementChannels = new List<MeasurementChannel> { new MeasurementChannel { ChannelNumber = 2, Name = "Cond", Value = 3.25, Unit = "mS/cm" } },
                    FScanValues = new[] { 300, 1000, 3000, 10000 }.Select((f, i) => new FScanValue { Frequency = f, Permittivity = 7.5 - i, Conductivity = 3.25 }).ToList(),
                },
                DencyteeDataSensor1 = new DencyteeData { TransmissionValue = 0.8f, TransmissionUnit = "%" },
                MeasuringPointSensor2 = "MP2", GuidSensor2 = glucose, Pmc1NameSensor2 = "Glucose", Pmc1ValueSensor2 = 4.5f,
                GlucoseDataSensor2 = new GlucoseData { S1Value = 2.91f, ATRUnit = "mV", REFUnit = "mV" },
                Events = new List<Event>
                {
                    new Event { Guid = weldetix, EventName = "Condition", EventTime = new DateTime(2026, 1, 2, 10, 0, 5), EventValue = 1 },
                    new Event { Guid = glucose, EventName = "Revision", EventTime = new DateTime(2026, 1, 2, 10, 0, 5), EventValue = 2 }, // same second, other sensor
                },
            };
            await access.SaveExperimentDataAsync(JsonConvert.SerializeObject(record));
            await access.SaveNoteAsync("SID1", JsonConvert.SerializeObject(record)); // touches sensor 1's temperature event only
            // The data row is found by experiment, timestamp and sensor guid, and its id links the
            // events saved next.
            var dataId = await access.GetExperimentDataIdAsync(id, record.Timestamp, weldetix);
            Assert.True(dataId > 0);
            await access.SaveEventsAsync(dataId, id, record.Timestamp, "Temperature_Sensor1", 37.1);
            // The events list below shows only 37.2, so saving the same event name twice for one
            // row keeps a single entry with the later value.
            await access.SaveEventsAsync(dataId, id, record.Timestamp, "Temperature_Sensor1", 37.2); // a second edit of the field
            Assert.Equal(1, await access.GetNumberOfDataIntervalsAsync(id, 100, 10));
            Assert.Equal(1, await access.GetNumberOfDataIntervalsAsync(id, 100, 2)); // 1 sampling time (2 sensor rows): 0 whole steps and a remainder
            // Values are rounded to three places so that a number returning with binary
            // floating-point noise still equals 37.2.
            Assert.Equal(new[] { ("Condition", 1d), ("Revision", 2d), ("Temperature_Sensor1", 37.2) },
                JArray.Parse(await access.GetEventsByExperimentIdAsync(id)).Select(e => ((string)e["eventName"], Math.Round((double)e["eventValue"], 3))));
            await access.SaveEventsAsync(dataId, id, record.Timestamp, "Note_Temperature", 36.8); // the temperature note's event
            // A JSON round trip gives a separate copy, so the tuple assignment below changes only
            // the second record: five seconds later, a new Pmc1 value, no frequency scan and no
            // events.
            var noScan = JsonConvert.DeserializeObject<ExperimentData>(JsonConvert.SerializeObject(record));
            (noScan.Timestamp, noScan.Pmc1ValueSensor1, noScan.WeldetixDataSensor1.FScanValues, noScan.Events) = ("2026-01-02 10:00:10", 2.5f, null, null);
            await access.SaveExperimentDataAsync(JsonConvert.SerializeObject(noScan));
            // TimestampMod is set by hand on the first record's rows. The load reports it as
            // TimestampOriginal, while the untouched second record reports its own Timestamp.
            new SQLiteCommand("UPDATE ExperimentData SET TimestampMod = '2026-01-02 10:00:04' WHERE Timestamp = '2026-01-02 10:00:05'", connection.SqliteConnection).ExecuteNonQuery();
            var loaded = JsonConvert.DeserializeObject<List<ExperimentData>>(await access.LoadExperimentDataAsync(JsonConvert.SerializeObject(new BusinessLogic.Experiment.LoadExperimentDataParameter(id, 1, 100, 1))));
            Assert.Equal(new[] { record.Timestamp, noScan.Timestamp }, loaded.Select(d => d.Timestamp)); // one record per timestamp
            Assert.Equal(loaded.Count, await access.GetNumberOfDataIntervalsAsync(id, 100, 1)); // one interval per record, not per sensor row
            Assert.Equal(("MP1", 1.5f, "MP2", 4.5f, 2.5f), (loaded[0].MeasuringPointSensor1, loaded[0].Pmc1ValueSensor1, loaded[0].MeasuringPointSensor2, loaded[0].Pmc1ValueSensor2, loaded[1].Pmc1ValueSensor1));
            Assert.Equal(("2026-01-02 10:00:04", noScan.Timestamp), (loaded[0].TimestampOriginal, loaded[1].TimestampOriginal));
            // With the last parameter at 2 instead of 1, only the first of the two timestamps
            // comes back.
            var everySecond = await access.LoadExperimentDataAsync(JsonConvert.SerializeObject(new BusinessLogic.Experiment.LoadExperimentDataParameter(id, 1, 100, 2)));
            Assert.Equal(new[] { record.Timestamp }, JsonConvert.DeserializeObject<List<ExperimentData>>(everySecond).Select(d => d.Timestamp));

            await access.SaveExperimentStatusAsync(id, false);
            await access.SaveAutoScaleAsync(id, true);
            // Only the time axis is saved, so ScaleEnd 9 becomes the experiment's ScaleEndX that
            // the listing checks.
            await access.SaveAxesScaleAsync(JsonConvert.SerializeObject(new[] { new AxisScale { ExperimentId = Guid.Parse(id), IsTimeAxis = true, ScaleStart = 1, ScaleEnd = 9 } }));
            await access.SaveYAxisConfigurationAsync(JsonConvert.SerializeObject(new[] { new YAxisConfiguration { ExperimentId = Guid.Parse(id), Guid = weldetix } }));
            await access.UpdateIsVCDSUWaveFlagAsync(JsonConvert.SerializeObject(new Models.Experiments.WeldetixSuWaveModel { ExperimentId = id, Guid = weldetix, IsVCDSUWave = true }));
            var listed = JsonConvert.DeserializeObject<List<Experiment>>(await access.LoadExperimentsAsync()).Single();
            Assert.Equal(("Batch 7", false, true, 9f), (listed.BatchName, listed.Active, listed.AutoScale, listed.ScaleEndX));
            // The order follows Position, so glucose at 1 comes before weldetix at 2. Sensors
            // follow the same order, which makes Sensors[1] the Weldetix sensor with the flag and
            // Pmc1Max set above.
            Assert.Equal(new[] { glucose, weldetix }, listed.SensorOrder.Select(p => p.Guid));
            Assert.Equal(new[] { "MP2", "MP1" }, listed.Sensors.Select(s => s.MeasuringPoint));
            Assert.True(listed.Sensors[1].IsVCDSUWave);
            Assert.Equal(100f, listed.Sensors[1].Pmc1Max);
            await Assert.ThrowsAsync<SQLiteException>(() => access.SaveExperimentAsync(JsonConvert.SerializeObject(listed))); // the id exists
            Assert.Single(JArray.Parse(await access.LoadExperimentsAsync())); // nothing of the failed save is kept
            Assert.True(await access.SensorHasAttachedExperimentAsync(weldetix));

            var progress = new Progress();
            // The result holds a status text first and the workbook path second, and the progress
            // callback must have received 100.
            var result = await access.ExportExperimentDataAsync(id, "9.1", "Expert", progress);
            Assert.Equal("ExportFinished", result[0]);
            Assert.Contains("100", progress.Values);
            using (var document = SpreadsheetDocument.Open(result[1], false))
            {
                // Each sensor gets a sheet named after its measuring point, so MP1 holds the
                // Weldetix data and MP2 the Glucose data.
                var weldetixRows = Rows(document, "MP1");
                Assert.Contains(weldetixRows, r => r.SequenceEqual(new[] { "Name", "Batch 7" }));
                Assert.Contains(weldetixRows, r => r.SequenceEqual(new[] { "Serial number", "SN-42" }));
                Assert.Contains(weldetixRows, r => r.SequenceEqual(new[] { "Fc", "0.85 MHz" }));
                // The data header is the only row containing an fc cell. Its frequency columns are
                // the scan frequencies followed by FrequencyUnit in square brackets.
                var header = weldetixRows.Single(r => r.Contains("fc"));
                Assert.Contains("fc | Eps. Difference | Alpha | R2 | RMSE | 300 [kHz] | 1000 [kHz] | 3000 [kHz] | 10000 [kHz] |", string.Join(" | ", header));
                // The last row containing 1.5 is the first record's data row, because
                // Pmc1ValueSensor1 was 1.5 there and 2.5 in the second record.
                var data = weldetixRows.Last(r => r.Contains("1.5"));
                Assert.Contains("3.25", data);
                Assert.Contains("36.8", data); // the float as it reads, not the double it was widened to
                // Permittivity was set to 7.5 - i, so the four frequency columns, starting at the
                // 300 [kHz] position, read 7.5, 6.5, 5.5 and 4.5.
                Assert.Equal(new[] { "7.5", "6.5", "5.5", "4.5" }, data.Skip(Array.IndexOf(header, "300 [kHz]")).Take(4));
                Assert.Equal(data.Length, weldetixRows.Single(r => r.Contains("2.5")).Length); // "not available" cells for each frequency of a scan
                Assert.Equal(record.Timestamp, data.Last()); // the note SaveNote marked
                Assert.Contains(weldetixRows, r => r.Contains("Condition"));
                Assert.Equal("00:00:05", weldetixRows.Single(r => r.Contains("2.5"))[2]); // time since the noted sample
                // Searches every worksheet for the first row whose first cell reads "Experiment
                // start" and takes that row's last cell, whose style index is checked next.
                var startCell = document.WorkbookPart.WorksheetParts.SelectMany(p => p.Worksheet.Descendants<Row>()).First(r => r.GetFirstChild<Cell>().CellValue.Text == "Experiment start").Elements<Cell>().Last();
                Assert.Equal(165u, document.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)startCell.StyleIndex.Value).NumberFormatId?.Value); // the date format
                var glucoseRows = Rows(document, "MP2");
                Assert.Contains(glucoseRows, r => r.Contains("2.91"));
                Assert.Contains(glucoseRows, r => r.Contains("Event") && r.Contains("ATR CC1 (mV)") && r.Contains("REF CC1 (mV)"));
            }

            // After the delete, the listing is empty and the sensor no longer counts as attached,
            // the opposite of the checks that passed before.
            await access.DeleteExperimentAsync(id);
            Assert.Equal("[]", await access.LoadExperimentsAsync());
            Assert.False(await access.SensorHasAttachedExperimentAsync(weldetix));
        }

        [Fact]
        public async Task UnknownExperimentLoadsAsAnEmptyExperiment()
        {
            // A fresh guid that no save has used.
            var unknown = Guid.NewGuid().ToString();

            Assert.Equal("[]", await access.LoadSensorsByAsync(unknown));
            Assert.Empty(await access.GetExperimentStartExtraDataAsync(unknown, unknown));
            // LoadExperimentById gives a new Experiment without export path: the export reports an error, opening fails.
            Assert.Equal(new[] { "ExportError", null }, await access.ExportExperimentDataAsync(unknown, "9.1", "Expert", new Progress()));
            Assert.False(await access.OpenExportFolderAsync(unknown));
        }
    }
}
