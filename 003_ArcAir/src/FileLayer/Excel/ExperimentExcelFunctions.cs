/*
 * Exports one experiment's stored sensor measurements from the SQLite database into an Excel
 * workbook, with one worksheet per sensor. WriteToExcel first builds and checks the target path
 * and creates the workbook. It then walks the sensors in order: for each one it loads events and
 * start extra data, opens a sheet, and pages through that sensor's rows in fixed-size chunks,
 * fetching the Weldetix, Dencytee or Glucose detail rows in each chunk's Id range before passing
 * everything to ExcelFileHandler. One SQLiteCommand is shared by the chunk queries, so each helper
 * that takes it replaces its text and parameters first. Progress goes to a JavaScript callback as
 * a percentage of the experiment's total row count, and sheet names are written after all sheets
 * are closed.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Data;
using ArcAir.DatabaseLayer;
using ArcAir.Logging;
using ArcAir.Models;
using CefSharp;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ArcAir.FileLayer.Excel
{
    /// <summary>
    /// Reads experiment data through the given DatabaseConnection and streams it into an Excel
    /// file; keeps no state between exports except the connection and logger.
    /// </summary>
    public class ExperimentExcelFunctions : IExperimentExcelFunctions
    {
        /// <summary>
        /// Logger created for the runtime type of this instance, used only to record exceptions
        /// caught by WriteToExcel.
        /// </summary>
        private readonly ILoggingAdapter _logger;

        /// <summary>
        /// Backing field for Connection; its SqliteConnection is used both for the shared chunk
        /// command and for the separate commands in the event and start-extra-data queries.
        /// </summary>
        private DatabaseConnection connection;

        /// <summary>
        /// Takes the database connection as given; nothing here opens or validates it, so it must
        /// be usable before WriteToExcel is called.
        /// </summary>
        public ExperimentExcelFunctions(DatabaseConnection connection)
        {
            _logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
            Connection = connection;
        }

        /// <summary>
        /// Settable after construction; a replaced connection is picked up by the next WriteToExcel
        /// call, since each call reads Connection afresh.
        /// </summary>
        public DatabaseConnection Connection
        {
            get => connection;
            set => connection = value;
        }


        /// <summary>
        /// Returns a two-slot array: slot 0 holds a status message and slot 1 holds the written
        /// file path, set only on success. On an early path or creation failure, or on any
        /// exception, slot 1 stays null.
        /// </summary>
        public string[] WriteToExcel(ExperimentDataForExport allData, IJavascriptCallback progressCallback)
        {
            // Length 2 is fixed so callers can always index both slots.
            string[] resultMessages = new string[2];

            try
            {
                // A true result means the export must stop; helper then either has no workbook
                // (path too long) or failed creation, and informationMsg carries the reason.
                if (CheckForExportPath(allData, out ExcelFileHandler helper, out string informationMsg, out string safeFileNamePath))
                {
                    resultMessages[0] = informationMsg;
                    return resultMessages;
                }

                // Chunk size is chosen per sensor inside the loop; zero here is only an initial
                // value.
                int chunksize = 0;
                string expId = allData.Experiment.Id.ToString();
                // These three lists stay parallel, with one entry per sensor at the same index,
                // and are passed together to WriteSheetName once every sheet is finished.
                var measuringPoint = new List<string>();
                var sheetId = new List<uint>(); //ExperimentSensorData.PmcModule
                var workSheetPartId = new List<string>();
                // One-based sheet index, raised once per sensor so sheet n belongs to
                // allData.Sensors[n-1].
                uint tabindex = 1;


                // This command is reused by every per-chunk query below, and disposed once all
                // sensors are written.
                using (var command = Connection.SqliteConnection.CreateCommand())
                {
                    // get the approximate computational weight
                    int total = this.GetTotalExperimentSensorData(expId, command);
                    // Running count of exported rows across all sensors, compared against the
                    // experiment-wide total so progress reaches 100 only after the last sensor.
                    int countAsProgress = 0;

                    // The sensor order in allData.Sensors decides the sheet order in the workbook.
                    for (int index = 0; index < allData.Sensors.Count; index++)
                    {
                        var sensor = allData.Sensors[index];
                        // Looks the sensor up again by Guid; with distinct Guids this yields the
                        // current sensor's own Pmc1Name, and with duplicate Guids the first match
                        // wins.
                        string pmc1Name = allData.Sensors.Find(s => s.Guid == sensor.Guid).Pmc1Name;

                        //get all datas from db        
                        var events = GetAllEventsFromDatabase(expId, allData.Sensors[index].Guid);
                        // allData is shared across iterations and overwritten here for each
                        // sensor, so after the loop it holds the last sensor's events, extra data
                        // and flags.
                        allData.ExperimentStartExtraData = this.GetExperimentStartExtraData(expId, allData.Sensors[index].Guid);
                        allData.TabIndex = (int)tabindex;

                        // At most one of these three flags is true, because they compare the same
                        // name against different sensor types; another type leaves all three
                        // false.
                        allData.IsWeldetixSensor = pmc1Name == ArcAir.AppConstants.GalleTix.Constants.SensorTypes.Weldetix;
                        allData.IsDencyteeSensor = pmc1Name == ArcAir.AppConstants.GalleTix.Constants.SensorTypes.Dencytee;
                        allData.IsGlucoseSensor = pmc1Name == ArcAir.AppConstants.GalleTix.Constants.SensorTypes.Glucose;

                        // Weldetix rows get smaller chunks, because each chunk also loads the F-scan
                        // values and measurement channels that fall in its id range.
                        chunksize = allData.IsWeldetixSensor ? 5000 : 20000;

                        // Sheet1 content is built from allData, so these assignments must happen
                        // before AddDataToSheet1 below.
                        allData.Pmc1Name = pmc1Name;
                        allData.Events = events;

                        #region Write to Excel File

                        // StartWriteSheet must come before GetWorkSheetPartId so the recorded part
                        // id is the one of the sheet just opened.
                        helper.StartWriteSheet();
                        measuringPoint.Add(allData.Sensors[index].MeasuringPoint);
                        sheetId.Add(tabindex);
                        workSheetPartId.Add(helper.GetWorkSheetPartId());

                        // Writes the per-sensor summary from allData before the measurement rows
                        // are streamed.
                        helper.AddDataToSheet1(allData);

                        // get all ExperimentSensorData
                        var totalExperimentSensorDataCount = this.GetTotalExperimentSensorData(expId, allData.Sensors[index].Guid, command);
                        // A sensor without rows still gets its sheet opened, summarised and
                        // closed, but gets no header and no progress update.
                        if (totalExperimentSensorDataCount > 0)
                        {
                            // calc how many chunks of chunksize datasets can be created
                            int chunkCount = totalExperimentSensorDataCount % chunksize == 0 ? totalExperimentSensorDataCount / chunksize : (totalExperimentSensorDataCount / chunksize) + 1;
                            for (var offset = 0; offset < chunkCount; offset++)
                            {
                                // Row offset for LIMIT/OFFSET paging; chunk 2 with chunksize 5000
                                // starts at row 10000.
                                int offsetNumber = offset * chunksize;
                                var exportList = this.GetExportListByLimit(expId, allData.Sensors[index].Guid, chunksize, offsetNumber, command);
                                // An empty chunk is skipped, which can happen if rows are removed
                                // between the count and this query.
                                if (exportList != null && exportList.Count != 0)
                                {
                                    // Rows are ordered by Id ascending, so the first and last Ids
                                    // bound the chunk and select the detail rows belonging to it.
                                    var startIndex = exportList.First().Id;
                                    var endIndex = exportList.Last().Id;

                                    // get all WeldetixData
                                    var weldetixData = this.GetWeldetixDataList(expId, allData.Sensors[index].Guid, startIndex, endIndex, command);
                                    // get all DencyteeData
                                    var dencyteeData = this.GetDencyteeList(expId, startIndex, endIndex, command, pmc1Name);
                                    // get all GlucoseData
                                    var glucoseData = this.GetGlucoseList(expId, startIndex, endIndex, command, pmc1Name);

                                    // on the segment start, populate the header
                                    if (offset == 0)
                                    {
                                        // The header is built from the first chunk only, so its
                                        // columns depend on the detail data present in that chunk;
                                        // it is written only if the first chunk is non-empty.
                                        helper.AddExperimentDataHeader(allData.TabIndex, exportList, weldetixData, dencyteeData, glucoseData, allData.Sensors[index]);
                                    }

                                    // write all measuring data to excel
                                    helper.AddDataToSheet2(exportList, allData.Events, weldetixData, dencyteeData, glucoseData, allData.Experiment.StartDate);

                                    // accumulate loaded data for js progress callback
                                    countAsProgress += exportList.Count;
                                    // Called after each chunk; with total from the experiment-wide
                                    // count, total is at least as large as any sensor's count, so
                                    // it is non-zero whenever this line runs.
                                    this.SendJsProgressMessage(progressCallback, countAsProgress, total);
                                }
                            }
                        }

                        // Each sheet is closed before the next sensor's StartWriteSheet, so sheets
                        // are written one after another.
                        helper.EndWriteSheet();
                        #endregion

                        tabindex++;
                    }
                }

                // Sheet names are written in one pass after all sheets exist, using the parallel
                // lists gathered in the loop.
                helper.WriteSheetName(measuringPoint, sheetId, workSheetPartId);
                helper.CloseDocument();

                // Slot 1 is filled only here, so callers can tell success by a non-null path.
                resultMessages[0] = AppConstants.FileLayer.Constants.ExportMessages.ExportFinished;
                resultMessages[1] = safeFileNamePath;
                return resultMessages;
            }
            catch (Exception exception)
            {
                // Any failure from the database, the readers or the Excel handler ends the whole
                // export here, and no partial path is returned.
                _logger.Error(exception, exception.Message);
                resultMessages[0] = AppConstants.FileLayer.Constants.ExportMessages.ExportError;
                return resultMessages;
            }
        }


        /// <summary>
        /// Sends to the incoming callback the progress value between 0 and 1.
        /// </summary>
        /// <param name="progressCallback">Client side function to call.</param>
        /// <param name="count">Amount of data fetched so far.</param>
        /// <param name="totalCount">Total amount of data to fetch for export.</param>
        private void SendJsProgressMessage(IJavascriptCallback progressCallback, int count, int totalCount)
        {
            // Fraction is capped at 1, rounded to two places and scaled to a percent: count 12345
            // of total 50000 gives 0.2469, rounded 0.25, sent as "25". The invariant culture keeps
            // a dot as decimal separator in the string.
            var progressMes = (Math.Round((Math.Min((double)count / (double)totalCount, 1)), 2) * 100).ToString(CultureInfo.InvariantCulture);

            // The browser-side callback can be gone while a long export runs; in that case
            // progress is dropped instead of calling it.
            if(!progressCallback.IsDisposed && progressCallback.CanExecute)
            {
                // Not awaited, so the export goes on without waiting for the JavaScript side.
                progressCallback.ExecuteAsync(progressMes);
            }
        }

        /// <summary>
        /// Returns true when the export must be abandoned, with longPathMsg set to the reason;
        /// false means the workbook was created at safeFileNamePath and helper is ready for sheets.
        /// </summary>
        private static bool CheckForExportPath(ExperimentDataForExport e, out ExcelFileHandler helper,
            out string longPathMsg, out string safeFileNamePath)
        {
            helper = new ExcelFileHandler();
            longPathMsg = string.Empty;
            string exportpath = e.Experiment.ExportPath;
            // The UTC timestamp in the file name keeps repeated exports of the same experiment
            // from reusing one path.
            var now = DateTime.UtcNow.ToString(AppConstants.Constants.Misc.TimestampFilenameFormat);
            safeFileNamePath = Path.Combine(exportpath, string.Format(AppConstants.Constants.Misc.ExportFilenameFormat, e.Experiment.Name, now));
            // Checked before any directory or file is created, so a too-long path leaves nothing
            // on disk; 260 characters and longer are refused.
            if (safeFileNamePath.Length >= 260)
            {
                longPathMsg = AppConstants.FileLayer.Constants.ExportMessages.ExportTooLongPath;
                return true;
            }

            // Creates the export folder if needed so CreateExcel can write the file.
            CommonFileFunctions.EnsureDirectoryExists(exportpath);

            // CreateExcel reports success with the ExportFinished message; any other string is
            // passed back as the failure reason.
            string workbook = helper.CreateExcel(safeFileNamePath);
            if (workbook != AppConstants.FileLayer.Constants.ExportMessages.ExportFinished)
            {
                longPathMsg = workbook;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Counts rows for one sensor of one experiment; this count sets how many chunks are read
        /// for that sensor's sheet.
        /// </summary>
        private int GetTotalExperimentSensorData(string experimentId, string guid, SQLiteCommand conn)
        {
            conn.CommandText = $@"SELECT count(*) FROM {AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData} WHERE {AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND {AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid";
            // Parameters are cleared because the command object is shared and still holds the
            // previous query's parameters.
            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@guid", guid));
            // count(*) always returns one row, so the scalar is never missing for a valid query.
            return int.Parse(conn.ExecuteScalar().ToString());
        }

        /// <summary>
        /// Counts rows for the whole experiment across all sensors; WriteToExcel uses it as the
        /// denominator for progress.
        /// </summary>
        private int GetTotalExperimentSensorData(string experimentId, SQLiteCommand conn)
        {
            conn.CommandText = $@"SELECT count(*) FROM {AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData} WHERE {AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId";
            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            return int.Parse(conn.ExecuteScalar().ToString());
        }

        /// <summary>
        /// Returns at most limit rows of one sensor, starting after skipping offset rows in
        /// ascending Id order; an offset past the end yields an empty list.
        /// </summary>
        private List<ExperimentSensorData> GetExportListByLimit(string experimentId, string guid, int limit, int offset, SQLiteCommand conn)
        {
            conn.CommandText = $@"SELECT * FROM {AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData} WHERE 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND 
{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid ORDER BY {AppConstants.DatabaseLayer.Constants.Tables.Id} ASC LIMIT @limit OFFSET @offset";

            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@guid", guid));
            conn.Parameters.Add(new SQLiteParameter("@limit", limit));
            conn.Parameters.Add(new SQLiteParameter("@offset", offset));

            List<ExperimentSensorData> export = new List<ExperimentSensorData>();

            // The using closes the reader before the shared command is executed again for the
            // detail queries.
            using (SQLiteDataReader reader = conn.ExecuteReader())

                while (reader.Read())
                {
                    var d = GetExperimentSensorData(reader);
                    export.Add(d);
                }

            return export;
        }

        /// <summary>
        /// Always returns a non-null object with empty lists, even for non-Weldetix sensors. Its rows
        /// are limited to the sensor-data Id range from minId to maxId, inclusive at both ends.
        /// </summary>
        private WeldetixData GetWeldetixDataList(string experimentId, string guid, int minId, int maxId, SQLiteCommand conn)
        {
            // Both lists start empty so callers can read them without null checks even when no
            // rows match.
            WeldetixData weldetixData = new WeldetixData()
            {
                FScanValues = new List<FScanValue>(),
                MeasurementChannels = new List<MeasurementChannel>()
            };

            // The two queries run one after another on the same command, each replacing its text
            // and parameters.
            GetWeldetixFScanValues(experimentId, weldetixData, conn, guid, minId, maxId);
            GetWeldetixMeasurementChannel(experimentId, weldetixData, conn, guid, minId, maxId);

            return weldetixData;
        }

        /// <summary>
        /// Appends F-scan rows of one sensor whose sensor-data Id lies in minId..maxId, inclusive,
        /// to weldetixData.FScanValues.
        /// </summary>
        private void GetWeldetixFScanValues(string experimentId, WeldetixData weldetixData, SQLiteCommand conn, string guid, int minId, int maxId)
        {
            conn.CommandText = $@"SELECT * FROM {AppConstants.DatabaseLayer.Constants.Tables.WeldetixFScanValue} 
                WHERE {AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND 
{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_ExperimentSensorDataId} >= @minId AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_ExperimentSensorDataId} <= @maxId";
            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@guid", guid));
            conn.Parameters.Add(new SQLiteParameter("@minId", minId));
            conn.Parameters.Add(new SQLiteParameter("@maxId", maxId));

            using (var reader = conn.ExecuteReader())

                while (reader.Read())
                {
                    // Each row is read by column name from SELECT *, so these columns must exist
                    // in the F-scan table.
                    FScanValue fScan = new FScanValue
                    {
                        Frequency = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_FrequencyValue),
                        FrequencyUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_FrequencyUnit),
                        Permittivity = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_PermittivityValue),
                        MeasuringPoint = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_MeasuringPoint),
                        Timestamp = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Timestamp),
                        DataId = reader.GetValue<int>(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixFScanValue_ExperimentSensorDataId),
                        Conductivity = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.WeldetixData_Cond)
                    };
                    weldetixData.FScanValues.Add(fScan);
                }
        }

        /// <summary>
        /// Appends measurement channel rows of one sensor in the inclusive Id range to
        /// weldetixData.MeasurementChannels.
        /// </summary>
        private void GetWeldetixMeasurementChannel(string experimentId, WeldetixData weldetixData, SQLiteCommand conn, string guid, int minId, int maxId)
        {
            conn.CommandText = $@"SELECT * FROM {AppConstants.DatabaseLayer.Constants.Tables.WeldetixMeasurementChannel} WHERE 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND 
{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_ExperimentSensorDataId} >= @minId AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_ExperimentSensorDataId} <= @maxId";

            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@guid", guid));
            conn.Parameters.Add(new SQLiteParameter("@minId", minId));
            conn.Parameters.Add(new SQLiteParameter("@maxId", maxId));

            using (var reader = conn.ExecuteReader())

                while (reader.Read())
                {
                    // Like the F-scan query, this reads columns by name from SELECT *, including
                    // measuring point and timestamp.
                    MeasurementChannel channel = new MeasurementChannel
                    {
                        ChannelNumber = reader.GetValue<uint>(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_ChannelNumber),
                        Name = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_Name),
                        Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_Value),
                        Unit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentWeldetixMeasurementChannel_Unit),
                        MeasuringPoint = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_MeasuringPoint),
                        Timestamp = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Timestamp)
                    };
                    weldetixData.MeasurementChannels.Add(channel);
                }
        }

        /// <summary>
        /// Returns null for any sensor type other than Dencytee, so AddExperimentDataHeader and
        /// AddDataToSheet2 receive null rather than an empty list for such sensors.
        /// </summary>
        private List<DencyteeData> GetDencyteeList(string experimentId, int minId, int maxId, SQLiteCommand conn, string sensorType)
        {
            if (sensorType != ArcAir.AppConstants.GalleTix.Constants.SensorTypes.Dencytee)
            {
                return null;
            }

            List<DencyteeData> dencyteeDataList = new List<DencyteeData>();
            // Filters by experiment and sensor-data Id range only, not by sensor Guid; the range
            // comes from one sensor's chunk.
            conn.CommandText = $@"SELECT * FROM {AppConstants.DatabaseLayer.Constants.Tables.DencyteeData} WHERE 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_ExperimentSensorDataId} >= @minId AND 
{AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_ExperimentSensorDataId} <= @maxId";

            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@minId", minId));
            conn.Parameters.Add(new SQLiteParameter("@maxId", maxId));

            using (var reader = conn.ExecuteReader())

                while (reader.Read())
                {
                    var d = new DencyteeData();
                    d.TransmissionValue = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_TransmissionValue);
                    d.TransmissionUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_TransmissionUnit);
                    d.ReflectionValue = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_ReflectionValue);
                    d.ReflectionUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_ReflectionUnit);
                    // Experiment id is taken from the argument, while the sensor-data id comes
                    // from the row.
                    d.experimentId = experimentId;
                    d.experimentDataId = reader.GetValue<uint>(AppConstants.DatabaseLayer.Constants.Tables.ExperimentDencyteeData_ExperimentSensorDataId);
                    dencyteeDataList.Add(d);
                }
            return dencyteeDataList;
        }

        /// <summary>
        /// Returns null for any sensor type other than Glucose, mirroring GetDencyteeList.
        /// </summary>
        private List<GlucoseData> GetGlucoseList(string experimentId, int minId, int maxId, SQLiteCommand conn, string sensorType)
        {
            if (sensorType != ArcAir.AppConstants.GalleTix.Constants.SensorTypes.Glucose)
            {
                return null;
            }

            List<GlucoseData> glucoseDataList = new List<GlucoseData>();
            // Like the Dencytee query, this filters by experiment and inclusive Id range without a
            // sensor Guid.
            conn.CommandText = $@"SELECT * FROM { AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData } WHERE 
{ AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND
{ AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ExperimentSensorDataId} >= @minId AND
{ AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ExperimentSensorDataId} <= @maxId";

            conn.Parameters.Clear();
            conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
            conn.Parameters.Add(new SQLiteParameter("@minId", minId));
            conn.Parameters.Add(new SQLiteParameter("@maxId", maxId));

            using (var reader = conn.ExecuteReader())

                while (reader.Read())
                {
                    var d = new GlucoseData();
                    d.S1Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_S1Value);
                    d.S2Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_S2Value);
                    d.S3Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_S3Value);
                    d.S4Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_S4Value);
                    d.ATR1Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ATR1Value);
                    d.ATR2Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ATR2Value);
                    d.ATR3Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ATR3Value);
                    d.ATR4Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ATR4Value);
                    d.ATRUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ATRUnit);
                    d.REF1Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_REF1Value);
                    d.REF2Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_REF2Value);
                    d.REF3Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_REF3Value);
                    d.REF4Value = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_REF4Value);
                    d.REFUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_REFUnit);
                    // The warning and error columns are read with GetUInt, unlike the nullable
                    // float readings above.
                    d.MeasurementWarnings = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_MeasurementWarnings);
                    d.CalibrationWarnings = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_CalibrationWarnings);
                    d.InterfaceWarnings = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_InterfaceWarnings);
                    d.HardwareWarnings = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_HardwareWarnings);
                    d.MeasurementErrors = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_MeasurementErrors);
                    d.CalibrationErrors = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_CalibrationErrors);
                    d.InterfaceErrors = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_InterfaceErrors);
                    d.HardwareErrors = reader.GetUInt(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_HardwareErrors);
                    // Experiment id comes from the argument; the sensor-data id comes from the
                    // row.
                    d.ExperimentId = experimentId;
                    d.ExperimentDataId = reader.GetValue<uint>(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_ExperimentSensorDataId);
                    d.Lactate = reader.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_Lactate);
                    d.LactateUnit = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentGlucoseData_LactateUnit);
                    glucoseDataList.Add(d);
                }
            return glucoseDataList;
        }

        /// <summary>
        /// Maps the current reader row to ExperimentSensorData by column name; the reader must
        /// already be positioned on a row.
        /// </summary>
        private ExperimentSensorData GetExperimentSensorData(SQLiteDataReader result)
        {
            return new ExperimentSensorData
            {
                Id = result.GetValue<int>(AppConstants.DatabaseLayer.Constants.Tables.Id),
                Timestamp = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Timestamp),
                ExperimentId = new Guid(result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentId)),
                Guid = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid),
                Pmc1Name = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Pmc1Name),

                Pmc1Value = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Pmc1Value),
                Pmc1Unit = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Pmc1Unit),
                SensorStatus = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_SensorStatus),

                TemperatureValue = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_TemperatureValue),
                TemperatureUnit = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_TemperatureValueUnit),
                Note = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Note),

                CondValue = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_CondValue),
                CondUnit = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_CondUnit),
                CondComment = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_CondComment),
                NoteTemperature = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_NoteTemperature)
            };
        }

        /// <summary>
        /// Uses its own command instead of the shared one, so it needs no parameter clearing and
        /// does not disturb the chunk queries.
        /// </summary>
        private List<Event> GetAllEventsFromDatabase(string experimentId, string guid)
        {
            List<Event> events = new List<Event>();
            using (SQLiteCommand conn = Connection.SqliteConnection.CreateCommand())
            {
                // Loads all events of one sensor in the experiment at once, with no chunking, so
                // they are available for every chunk written to that sensor's sheet.
                conn.CommandText = $@"SELECT E.* FROM {AppConstants.DatabaseLayer.Constants.Tables.ExperimentEvents} AS E 
WHERE {AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND
{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid ";

                conn.Parameters.Add(new SQLiteParameter("@expId", experimentId));
                conn.Parameters.Add(new SQLiteParameter("@guid", guid));
                using (SQLiteDataReader reader = conn.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var d = new Event
                        {
                            MeasuringPoint = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_MeasuringPoint),
                            EventName = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Event_EventName),
                            EventTime = reader.GetValue<DateTime>(AppConstants.DatabaseLayer.Constants.Tables.Event_EventTime),
                            EventValue = reader.GetValue<double>(AppConstants.DatabaseLayer.Constants.Tables.Event_EventValue),
                            ExperimentDataTimestamp = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentSensorData_Timestamp),
                            Guid = reader.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid)
                        };
                        events.Add(d);
                    }
                    // Returning inside the usings still disposes the reader and the command.
                    return events;
                }
            }
        }


        /// <summary>
        /// Uses its own command, like the event query, and returns one entry per matching
        /// start-extra-data row.
        /// </summary>
        private List<ExperimentStartExtraData> GetExperimentStartExtraData(string expId, string guid)
        {
            using (SQLiteCommand conn = Connection.SqliteConnection.CreateCommand())
            {
                // LEFT JOIN keeps start-extra rows that have no matching sensor row, leaving
                // SensorType empty for them; several matching sensor rows repeat the start-extra
                // row once per match.
                conn.CommandText = $@"SELECT E.*, S.{AppConstants.DatabaseLayer.Constants.Tables.StartExtraSensorData_SensorType}
                    FROM {AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtraData} AS E 
                    LEFT JOIN {AppConstants.DatabaseLayer.Constants.Tables.StartExtraSensorData} AS S 
                    ON E.{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = S.{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} and 
                    E.{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = S.{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid}
                        WHERE E.{AppConstants.DatabaseLayer.Constants.Tables.ExperimentId} = @expId AND E.{AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid} = @guid";

                conn.Parameters.Add(new SQLiteParameter("@expId", expId));
                conn.Parameters.Add(new SQLiteParameter("@guid", guid));
                using (SQLiteDataReader reader = conn.ExecuteReader())
                {
                    return GetExperimentStartExtraDataFromReader(reader);
                }
            }
        }

        /// <summary>
        /// Reads the reader to its end and maps each row; an empty result gives an empty list,
        /// never null.
        /// </summary>
        private List<ExperimentStartExtraData> GetExperimentStartExtraDataFromReader(SQLiteDataReader result)
        {
            var extraData = new List<ExperimentStartExtraData>();
            while (result.Read())
            {
                var d = new ExperimentStartExtraData()
                {
                    ExperimentId = result.GetValue<string>(AppConstants.DatabaseLayer.Constants.Tables.ExperimentId),
                    Guid = result.GetValue<string>(AppConstants.DatabaseLayer.Constants.Tables.Sensor_Guid),
                    CellFactor = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_CellFactor),
                    CellTypeMode = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_CellTypeMode),
                    FHighUnit = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_FHighUnit),
                    FHighValue = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_FHighValue),
                    FcUnit = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_FcUnit),
                    FcValue = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_FcValue),
                    MovingAverage = result.GetIntOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_MovingAverage),
                    Offset = result.GetFloatOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_Offset),
                    SerialNumber = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_SerialNumber),
                    FirmwareVersion = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.ExperimentStartExtra_FirmwareVersion),
                    ConnectionType = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_ConnectionType),

                    CorrelationModel = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_CorrelationModel),
                    ChecksumValue = result.GetStringOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_CorrelationChecksumValue),
                    CreationDateOfCorrelationModel = result.GetDatetimeOrNull(AppConstants.DatabaseLayer.Constants.Tables.Sensor_CreationDateOfCorrelationModel),
                    IsWeldetixAdvanced = result.GetValue<bool>(AppConstants.DatabaseLayer.Constants.Tables.StartExtraSensorData_IsAdvanced),
                    SensorType = result.GetValue<string>(AppConstants.DatabaseLayer.Constants.Tables.StartExtraSensorData_SensorType)
                };
                extraData.Add(d);
            }
            return extraData;
        }

    }
}
