/*
 * Checks the file controllers against a temporary folder per test: a logging CSV export, a licence
 * transfer text file, a model checksum check and a trace CSV guarded by a per-sensor lock. Json
 * lets the inputs use single quotes and a DIR placeholder, which becomes the folder path with
 * backslashes doubled so the JSON stays valid.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ArcAir.Common;
using ArcAir.FileLayer;
using Xunit;

namespace ArcAir.Tests
{
    public class FileTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirFiles" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Json(string json) => json.Replace('\'', '"').Replace("DIR", dir.Replace("\\", "\\\\"));

        [Fact]
        public void WeldetixLoggingCsvHasSettingsHeaderAndOneRowPerMeasurementAndIsNeverOverwritten()
        {
            var controller = new FileSystemController();
            string info = Json("{'loggingName':'run','exportPath':'DIR','batchName':'B1','startDateTime':'2024-05-01T10:00:00','conductivityUnit':'mS/cm','permittivityUnit':'pF/cm','cellDensityUnit':'%','temperatureUnit':'C','fScanValues':[1000.0]}");
            string data = Json("[{'timestamp':'2024-05-01T10:00:00','sensorStatus':'0','events':[{'Time':'2024-05-01T10:00:00','Event':'Flushing'}],'conductivityValue':'1.50','permittivityValue':'2.25','cellDensityValue':'0.80','temperatureValue':'37.00'},"
                + "{'timestamp':'2024-05-01T10:30:00','events':[],'frequencyUnit':'Hz','conductivityValue':'1.60','permittivityValue':'2.50','cellDensityValue':'0.90','temperatureValue':'36.50','fcValue':'0.5','fScanValues':['7.25']}]");

            Assert.True(controller.SaveWeldetixSensorLoggingToCsvBy(info, data));
            // The same export again does not overwrite run.csv: it goes to run(1).csv, checked
            // below to be identical.
            Assert.True(controller.SaveWeldetixSensorLoggingToCsvBy(info, data));
            // Data that is not JSON makes the export return false.
            Assert.False(controller.SaveWeldetixSensorLoggingToCsvBy(info, "not json"));

            string[] lines = File.ReadAllLines(Path.Combine(dir, "run.csv"), Encoding.Latin1);
            Assert.Equal(lines, File.ReadAllLines(Path.Combine(dir, "run(1).csv"), Encoding.Latin1));
            Assert.Contains("Batch name,B1", lines);
            // Times are formatted with ToUiCultureString, so the expected rows follow the
            // machine's UI culture.
            string first = new DateTime(2024, 5, 1, 10, 0, 0).ToUiCultureString(), second = new DateTime(2024, 5, 1, 10, 30, 0).ToUiCultureString();
            Assert.Contains(first + ",Flushing", lines);
            // The last four lines are a heading, the column header and one row per measurement.
            // After the timestamp come two elapsed times from the start; status 0 is written as OK
            // and a missing status as Unknown; the first row ends after temperature, while the
            // second puts 7.25 under the 1000 Hz step column.
            Assert.Equal(new[]
            {
                "Logged data",
                ",,,Conductivity [mS/cm],Permittivity [pF/cm],Density [%],Temperature [C],fc,Eps. Difference,Alpha,R2,RMSE,Step 1000Hz],Status",
                first + ",00:00:00,00:00:00,1.50,2.25,0.80,37.00,OK",
                second + ",00:30:00,00:30:00,1.60,2.50,0.90,36.50,0.5,,,,,7.25,Unknown",
            }, lines[^4..]);
        }

        [Fact]
        public void LicenceExportWritesTheNamedFileAndFailsForAMissingFolder()
        {
            var controller = new FileSystemController();
            string licence = Json("{'sensorName':'Sensor A','sensorId':'S1','licence':'L2','licenceKey':'K3','isTransfer':true,'filePath':'DIRPART'}");

            // The file goes into filePath, named after the sensor id and licence, with one quoted
            // KEY=value line per field and a fixed FORMAT line.
            Assert.True(controller.ExportTransferLicence(licence.Replace("PART", "")));
            Assert.Equal(new[] { "SENSOR_NAME=\"Sensor A\"", "SENSOR_ID=\"S1\"", "LICENCE=\"L2\"", "LICENCE_KEY=\"K3\"", "FORMAT=\"eps1\"" },
                File.ReadAllLines(Path.Combine(dir, "LICENCE_MESSAGE_S1_L2.txt")));
            // A folder that does not exist makes the export return false.
            Assert.False(controller.ExportTransferLicence(licence.Replace("PART", "/missing")));
        }

        [Fact]
        public void MvdaModelValidatesOnlyWithItsChecksum()
        {
            string checksummed = "{\"id\":7,\"creation_date\":\"2024-01-02\",\"creation_time\":\"10:00\",\"organism\":\"E.coli\",\"used_variables\":[\"a\",\"b\"],"
                + "\"ridge_coefficients\":[\"1.5\",\"-2\"],\"ridge_intercept\":\"0.1\",\"responses\":[\"titer\"],\"response_units\":[\"g/L\"]}";
            // The hash is the lowercase hex MD5 of this text, which omits name and description and
            // spells the organism without its space.
            string checksum = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(checksummed))).ToLowerInvariant();
            string model = Json("{'name':'any','description':'not summed','id':7,'creation_date':'2024-01-02','creation_time':'10:00','organism':'E. coli','used_variables':['a','b'],"
                + "'ridge_coefficients':['1.5','-2'],'ridge_intercept':'0.1','responses':['titer'],'response_units':['g/L'],'checksum':'CHECK'}");
            var controller = new MvdaFileController();

            // Still valid with text after the 32 hex digits; a changed used variable or a hash one
            // digit short fails.
            Assert.True(controller.ValidateChecksumBy(model.Replace("CHECK", checksum + "trailing")));
            Assert.False(controller.ValidateChecksumBy(model.Replace("CHECK", checksum).Replace("\"b\"", "\"c\"")));
            Assert.False(controller.ValidateChecksumBy(model.Replace("CHECK", checksum[..31])));
        }

        [Fact]
        public async Task TraceFileGetsHeaderAndRowsAndIsWrittenAgainAfterTheLockIsRemoved()
        {
            var functions = new RecordMeasuredVariablesFileFunctions();
            string structure = Json("{'filePath':'DIR','fileName':'trace.csv','headerSection':'Product X','measurementColumns':[{'description':'Flow','unit':'l/min'}]}");
            string path = Path.Combine(dir, "trace.csv");
            // Expected header: headerSection, a blank line, fixed column names with the
            // measurement description placed after vt, then a units row with the unit in the third
            // column.
            string[] header = { "Product X", "", "Timestamp,vt [m/s],Flow,Density Conversion,InternalTemperatureK,VerificationStatus,Differential Pressure Offset [kPa],"
                + "Atmosphere Pressure Offset [kPa],Low Flow Calibration Factor,Low Flow Calibration Base Density,CRC", ",,l/min" };

            Assert.True(await functions.SaveStructureToFileByAsync("s1", structure));
            Assert.True(await functions.SaveColumnDataToFileByAsync(Json("{'filePath':'DIR','fileName':'trace.csv','columnData':['t1','0.1','5']}")));
            Assert.True(await functions.SaveColumnDataToFileByAsync(Json("{'filePath':'DIR','fileName':'trace.csv','columnData':['t2','0.2','6']}")));
            // Each call appends one comma-joined row after the header.
            Assert.Equal([.. header, "t1,0.1,5", "t2,0.2,6"], File.ReadAllLines(path));

            Assert.True(await functions.RemoveFileLockByAsync("s1"));
            // Removing a lock is true only for a sensor that holds one.
            Assert.False(await functions.RemoveFileLockByAsync("unknown"));
            Assert.True(await functions.SaveStructureToFileByAsync("s1", structure));
            // With the lock gone, writing the structure again starts the file over with only the
            // header.
            Assert.Equal(header, File.ReadAllLines(path));
            Assert.True(await functions.RemoveFileLockByAsync("s1"));
        }
    }
}
