using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ArcAir.Common;
using ArcAir.Controls;
using ArcAir.Extensions;
using ArcAir.Handler;
using ArcAir.Logging;
using ArcAir.Models;
using ArcAir.Models.WeldetixSensorLogging;
using ArcAir.Models.MultiVariateDataAnalysis;
using ArcAir.Properties;
using Arc.Common.Interfaces;
using Arc.Common.Util;
using Arc.Communication.Common;
using Arc.Communication.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArcAir.FileLayer
{
    /// <summary>
    /// Opens file and folder pickers on the WPF dispatcher thread and hands the chosen paths back
    /// as plain strings or JSON. It also writes logging CSV files through
    /// WeldetixFileWritingController and licence text files.
    /// </summary>
    public class FileSystemController
    {
        #region Serilog
        /// <summary>
        /// This logger is created on first use and is used only by StoreLicenceFile.
        /// PublicationOnly lets racing threads each build an instance, but only one is kept.
        /// </summary>
        private static readonly Lazy<Serilog.ILogger> _logger =
            new Lazy<Serilog.ILogger>(() => Serilog.Log.ForContext<FileSystemController>(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        #endregion

        /// <summary>
        /// Errors from SaveWeldetixSensorLoggingToCsvBy and warnings from ExportTransferLicence go
        /// to this adapter rather than to the Serilog logger.
        /// </summary>
        private readonly ILoggingAdapter loggingAdapter;

        public const string ArcSensor = "ArcSensor";
        public const string ArcWirelessConverter = "ArcWirelessConverter";
        public const string ArcWiAdapter = "ArcWiAdapter";
        public const string WeldetixArcLicences = "WeldetixArcLicences";
        public const string MvdaModel = "MVDA_MODEL";

        public FileSystemController()
        {
            loggingAdapter = ArcAir.Logging.LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        /// <summary>
        /// return a text JSON protocol to CEF
        /// </summary>
        /// <param name="path">a file path</param>
        /// <returns>a text in JSON format</returns>
        public string LoadJsonBy(string path)
        {
            return CommonFileFunctions.LoadJsonBy(path);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the path assigned inside the lambda is set before
        /// the method returns. If the dispatcher is null, the dialog is skipped and an empty string
        /// is returned. Any exception thrown while picking is swallowed, which also gives an empty
        /// string.
        /// </summary>
        public string GetFileOrFolderPath(string displayName, string fileExtensionFilterString, bool folderPicker = false)
        {
            string path = string.Empty;
            Application.Current.Dispatcher?.Invoke(() =>
            {
                try
                {
                    if (folderPicker)
                    {
                        FolderPicker folderOutputPath = new FolderPicker { Title = "Select a output path" };
                        folderOutputPath.InputPath = ".";
                        // IntPtr.Zero is passed as the owner handle. ResultPath is read only when
                        // ShowDialog returns true, so a cancelled picker leaves path empty.
                        bool chooseFileReturn = folderOutputPath.ShowDialog(IntPtr.Zero);
                        if (chooseFileReturn)
                        {
                            path = folderOutputPath.ResultPath;
                        }
                    }
                    else
                    {
                        // A null filter skips the dialog entirely and returns an empty string.
                        path = fileExtensionFilterString != null ? Tools.GetFileOrFolderPath(displayName, fileExtensionFilterString) : string.Empty;
                    }
                }
                catch (Exception)
                {
                }

            });
            return path;
        }

        public string GetFolderPath()
        {
            // The null arguments do not matter here, because the folderPicker branch uses neither
            // the display name nor the filter.
            return GetFileOrFolderPath(null, null, true);
        }

        /// <summary>
        /// Picks a file on the UI thread and checks its extension there. The file is read
        /// afterwards on the caller's thread. The result is returned as JSON with the keys
        /// filePath, fileContent, tooLarge and hasHeader, and fileContent holds the bytes as
        /// Base64. Exceptions from the dialog part are only written to the console, while
        /// exceptions from File.ReadAllBytes reach the caller.
        /// </summary>
        public string GetFilePathAndContent()
        {
            string fileContent = string.Empty;
            string filePath = string.Empty;
            bool tooLarge = false;
            bool hasHeader = false;

            Application.Current.Dispatcher?.Invoke(() =>
            {
                try
                {
                    filePath = Tools.GetFileOrFolderPath(null, SaveFileType.AllConfig);

                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        // Path.GetExtension keeps the leading dot, so the values in
                        // SaveFileType.ExtConfig are compared in that form.
                        string extension = Path.GetExtension(filePath);
                        // When the extension is rejected, filePath is cleared so the file is not
                        // read or returned.
                        if (!SaveFileType.ExtConfig.Contains(extension))
                        {
                            filePath = string.Empty;
                            MessageDialog dialog = new MessageDialog(
                                ArcAir.Properties.Resources.String_Wrong_File_Type,
                                MessageDialog.MessageCode.WrongFileType,
                                MessageDialogBox.ButtonType.OK);
                            dialog.ShowDialog();
                        }
                        else
                        {
                            // Every accepted extension except ExtCsv is flagged as having a
                            // header.
                            hasHeader = extension != SaveFileType.ExtCsv;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });

            if (!string.IsNullOrEmpty(filePath))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                // The limit is 300 * 1024 = 307200 bytes. A file of exactly 307200 bytes is
                // encoded, while one of 307201 bytes sets tooLarge and leaves fileContent empty,
                // though filePath is still returned.
                if (bytes.Length > 300 * 1024)
                {
                    tooLarge = true;
                }
                else
                {
                    fileContent = Convert.ToBase64String(bytes);
                }
            }

            return JsonConvert.SerializeObject(new
            {
                filePath = filePath,
                fileContent = fileContent,
                tooLarge = tooLarge,
                hasHeader = hasHeader,
            });
        }


        /// <summary>
        /// Maps the view type to a pair of values for Tools.GetFileOrFolderPath and opens that
        /// dialog on the UI thread. The settings view and the sensor capture views share the
        /// AllConfig filter but differ in the first argument. An unknown view type leaves both
        /// values empty and still opens the dialog.
        /// </summary>
        public string GetFilePathBy(string viewType)
        {
            string filePath = string.Empty;
            string usedFileType = string.Empty;
            string usedSaveFileType = string.Empty;
            switch (viewType)
            {
                case ArcDisplayConstants.ViewTypeSettings:
                    usedFileType = SaveFileType.AllConfig;
                    usedSaveFileType = SaveFileType.AllConfig;
                    break;
                case ArcDisplayConstants.ViewTypeSensorCapture:
                case ArcDisplayConstants.ViewTypeMultiValueSensorCapture:
                    usedFileType = SaveFileType.AllConfig;
                    usedSaveFileType = SaveFileType.ExtSensorDataBlock;
                    break;
                case ArcDisplayConstants.ViewTypeWirelessConverter:
                    usedFileType = SaveFileType.WirelessConverterConfig;
                    usedSaveFileType = SaveFileType.ExtConfigDataBlock;
                    break;
                case ArcDisplayConstants.ViewTypeWirelessAdapter:
                    usedFileType = SaveFileType.WirelessAdapterConfig;
                    usedSaveFileType = SaveFileType.ExtConfigDataBlock;
                    break;
                default:
                    break;
            }

            Application.Current.Dispatcher?.Invoke(() =>
            {
                // The argument order here is usedSaveFileType first, then usedFileType. This is
                // the same position that GetFileOrFolderPath fills with displayName.
                filePath = Tools.GetFileOrFolderPath(usedSaveFileType, usedFileType);
            });

            return filePath;
        }

        /// <summary>
        /// Returns false when either JSON string fails to deserialize or the writer throws, and
        /// logs that exception. Failures inside CreateWeldetixLogFile are caught there and also
        /// come back as false, but they are not logged.
        /// </summary>
        public bool SaveWeldetixSensorLoggingToCsvBy(string informationDataBlockJson, string weldetixMeasuringDataBlocksJson)
        {
            try
            {
                WeldetixLoggingConfiguration loggingConfig = JsonConvert.DeserializeObject<WeldetixLoggingConfiguration>(informationDataBlockJson);
                List<WeldetixMeasuringData> weldetixMeasuringDatas =
                    JsonConvert.DeserializeObject<List<WeldetixMeasuringData>>(weldetixMeasuringDataBlocksJson);

                // true marks this as sensor logging, which leaves out the comment columns.
                WeldetixFileWritingController weldetixFileWriting =
                    new WeldetixFileWritingController(loggingConfig, weldetixMeasuringDatas, true);
                return weldetixFileWriting.CreateWeldetixLogFile();
            }
            catch (Exception ex)
            {
                loggingAdapter.Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// StoreLicenceFile logs and rethrows its failures, so the catch here turns any write or
        /// deserialization error into false with a warning.
        /// </summary>
        public bool ExportTransferLicence(string licenceFileDataJson)
        {
            bool result = true;
            try
            {
                Models.WeldetixLicences.LicencesFileData licenceFileData =
                    JsonConvert.DeserializeObject<Models.WeldetixLicences.LicencesFileData>(licenceFileDataJson);
                StoreLicenceFile(licenceFileData);
            }
            catch (Exception ex)
            {
                result = false;
                loggingAdapter.Warning("File: FileSystemController.cs; Method: ExportTransferLicence(); Exception={0} Trace={1}",
                            ex.Message, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Writes a text file named LICENCE_MESSAGE_&lt;SensorId&gt;_&lt;Licence&gt;.txt into
        /// model.FilePath. For example, SensorId S1 and Licence L2 give LICENCE_MESSAGE_S1_L2.txt.
        /// StreamWriter creates the file, or overwrites one that already has that name.
        /// </summary>
        private void StoreLicenceFile(Models.WeldetixLicences.LicencesFileData model)
        {
            try
            {
                string sensorName = "SENSOR_NAME=\"{0}\"";
                string sensorId = "SENSOR_ID=\"{0}\"";
                string licence = "LICENCE=\"{0}\"";
                string licenceKey = "LICENCE_KEY=\"{0}\"";
                string licenceFormat = "FORMAT=\"eps1\"";
                string licenceFileName =
                    "LICENCE_MESSAGE_" + model.SensorId + "_" + model.Licence + ".txt";

                using (var sw = new StreamWriter(Path.Combine(model.FilePath,licenceFileName)))
                {
                    // WriteLine(format, arg) fills the {0} placeholder, so each line reads like
                    // SENSOR_NAME="value".
                    sw.WriteLine(sensorName, model.SensorName);
                    sw.WriteLine(sensorId, model.SensorId);
                    sw.WriteLine(licence, model.Licence);
                    sw.WriteLine(licenceKey, model.LicenceKey);
                    sw.WriteLine(licenceFormat, model.IsTransfer ? "SSH" : "AP");
                }
            }
            catch (Exception ex)
            {
                // Formatting the model uses its ToString. The bare throw keeps the original stack
                // trace for ExportTransferLicence.
                var error = string.Format("Failed to save {0}", model);
                _logger.Value.Warning(ex, error);
                throw;
            }
        }
    }
    /// <summary>
    /// Holds one logging configuration and its list of measurements. CreateWeldetixLogFile writes
    /// them as a single CSV in fixed sections: settings, events, column header, then one row per
    /// measurement.
    /// </summary>
    public class WeldetixFileWritingController
    {
        /// <summary>
        /// When true, the comment is left out in three places: the settings block, the header row
        /// and every data row. These three places must stay in step.
        /// </summary>
        private readonly bool isSensorLogging;
        private readonly List<WeldetixMeasuringData> measuringData;
        private readonly WeldetixLoggingConfiguration loggingConfiguration;

        public WeldetixFileWritingController(WeldetixLoggingConfiguration weldetixLoggingConfiguration, List<WeldetixMeasuringData> weldetixLogData, bool isSensorDataLogging)
        {
            // This adapter is local and is used only for the null-data warning below.
            ILoggingAdapter loggingAdapter = ArcAir.Logging.LoggingFactory.Instance.GetLoggingAdapter(GetType());
            loggingConfiguration = weldetixLoggingConfiguration;
            isSensorLogging = isSensorDataLogging;
            // A null list is replaced by an empty one so the later Count and foreach calls work.
            // The CSV then has its headers and no data rows, and the logger status reads "Log
            // status not available!".
            if (weldetixLogData == null)
            {
                string logType = isSensorLogging ? "Sensor" : "MonitorStation";
                loggingAdapter.Warning(logType + " Weldetix logging data is null.");
                weldetixLogData = new List<WeldetixMeasuringData>();
            }

            if (isSensorLogging)
            {
                // Sensor logging gets a new list that holds the same item objects. Either way, the
                // comment edits in writeMeasuringDataBlocks change the caller's items.
                measuringData = weldetixLogData.Select(item => item).ToList();
                return;
            }

            measuringData = weldetixLogData;

        }

        /// <summary>
        /// Returns false on any exception without logging it. The file name comes from the export
        /// path, Constants.FilePathSep, the logging name and Constants.CsvSuffix.
        /// </summary>
        public bool CreateWeldetixLogFile()
        {
            bool result = true;

            try
            {
                // Forward slashes in the configured path are turned into the platform separator,
                // so paths written with '/' still resolve.
                string exportPath = loggingConfiguration.ExportPath.Replace('/', Path.DirectorySeparatorChar);
                string filePath = exportPath + Constants.FilePathSep + loggingConfiguration.LoggingName + Constants.CsvSuffix.Replace('/', '\\');

                // check if the file exists first
                if (File.Exists(filePath))
                {
                    // An existing file is not overwritten. The path is replaced with the name that
                    // FileHelper.GetNewFileName returns.
                    filePath = FileHelper.GetNewFileName(filePath);
                }

                // Create the output path directory first (if not existing)
                CommonFileFunctions.EnsureDirectoryExists(exportPath);

                // The section order matters, because the header row defines the columns that the
                // data rows written after it must match.
                using (var csvFileWriter = new CsvFileWriter(filePath, false, Helper.GetSensorEncoding()))
                {
                    csvFileWriter.WriteLine("Export Settings");
                    writeInformationDataBlocks(csvFileWriter);
                    writeLoggingEvents(csvFileWriter);
                    writeMeasuringDataHead(csvFileWriter);
                    writeMeasuringDataBlocks(csvFileWriter);
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        private void writeInformationDataBlocks(CsvFileWriter csvFileWriter)
        {
            csvFileWriter.WriteLine("Export & Logging Settings");
            csvFileWriter.WriteLine("Batch name", loggingConfiguration.BatchName);
            csvFileWriter.WriteLine("Start date/time", loggingConfiguration.StartDateTime);
            csvFileWriter.WriteLine("Sampling time [h]", loggingConfiguration.SamplingTime);
            csvFileWriter.WriteLine("User ", loggingConfiguration.User);

            if (!isSensorLogging)
            {
                // Newlines become "/" so a multi-line comment stays on one CSV line.
                csvFileWriter.WriteLine("Comment", loggingConfiguration.Comment?.Replace("\n", "/"));
            }

            csvFileWriter.WriteLine("Logger status",
                measuringData.Count != 0 ? measuringData.Last()?.GetStatusText() : "Log status not available!");

            csvFileWriter.WriteLine("Serial number", loggingConfiguration.SerialNumber);
            csvFileWriter.WriteLine("Offset value [pF]", ExportHelper.Format2DecimalPlaceString((double)loggingConfiguration.Offset));
            csvFileWriter.WriteLine("Cell factor [1/m]", ExportHelper.Format2DecimalPlaceString((double)loggingConfiguration.CellFactor));

            // InvariantCulture keeps the decimal separator as '.' whatever the UI culture is.
            csvFileWriter.WriteLine(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Cell type mode={0}, Fc={1}{2}, F high={3}{4}, Moving average={5} ",
                    loggingConfiguration.CellTypeMode, loggingConfiguration.FcValue, loggingConfiguration.FcUnit, loggingConfiguration.FHighValue,
                    loggingConfiguration.FHighUnit, loggingConfiguration.MovingAverage));


            // The empty line separates this block from the events section.
            csvFileWriter.WriteLine();
        }

        /// <summary>
        /// Writes one row per event of every measurement, in list order, with the time and event
        /// type as columns. A missing Time or Event field gives an empty cell. Times are parsed
        /// with invariant formatting and written in the UI culture.
        /// </summary>
        private void writeLoggingEvents(CsvFileWriter csvFileWriter)
        {
            csvFileWriter.WriteLine("Sensor logging events");
            foreach (WeldetixMeasuringData measuringDataBlock in measuringData)
            {
                // The foreach casts each element to JObject. A non-object element throws, and
                // CreateWeldetixLogFile then returns false.
                foreach (JObject eventObj in measuringDataBlock.Events)
                {
                    var time = eventObj.GetValue("Time");
                    var eventType = eventObj.GetValue("Event");
                    var csvRow = new CsvRow
                    {
                        time == null ? string.Empty : Convert.ToDateTime(time, DateTimeFormatInfo.InvariantInfo).ToUiCultureString(),
                        eventType == null ? string.Empty : eventType.ToString()
                    };
                    csvFileWriter.WriteRow(csvRow);
                }
            }

            csvFileWriter.WriteLine();
        }

        /// <summary>
        /// The three empty leading cells sit above the timestamp, elapsed-time and time-since-flush
        /// columns. Then come the optional comment column, the four measured values, the optional
        /// scan columns and Status.
        /// </summary>
        private void writeMeasuringDataHead(CsvFileWriter csvFileWriter)
        {
            WeldetixMeasuringData firstData = measuringData.Count != 0 ? measuringData.First() : null;
            csvFileWriter.WriteLine("Logged data");
            var csvRow = new CsvRow { "", "", "" };
            if (!isSensorLogging)
            {
                csvRow.Add("Comment");
            }

            csvRow.AddRange(new List<string>
            {
                "Conductivity [" + loggingConfiguration.ConductivityUnit + "]",
                $"Permittivity [" + loggingConfiguration.PermittivityUnit + "]",
                $"Density [" + loggingConfiguration.CellDensityUnit + "]",
                $"Temperature [" + loggingConfiguration.TemperatureUnit + "]"
            });

            // The header adds scan columns when the configuration has scan values. The data rows
            // add them when each measurement has its own scan values, so the two conditions decide
            // whether the columns line up.
            if (loggingConfiguration.FScanValues.Count != 0)
            {
                csvRow.AddRange(new List<string>()
                {
                    "fc",
                    "Eps. Difference",
                    "Alpha",
                    "R2",
                    "RMSE"
                });
                if (firstData != null)
                {
                    // The unit is taken from the first measurement only, with "Hz" as the default.
                    // For example, 1000.4 with unit kHz becomes "Step 1000kHz]". Math.Round uses
                    // banker's rounding, so 2.5 becomes 2.
                    string unit = firstData.FrequencyUnit ?? "Hz";
                    foreach (double? v in loggingConfiguration.FScanValues)
                    {
                        // Null scan values get no header cell.
                        if (v == null) continue;
                        csvRow.Add(
                            "Step " + (int)Math.Round(v.Value) + unit + "]"
                        );
                    }
                }
            }

            csvRow.Add("Status");
            csvFileWriter.WriteRow(csvRow);
        }

        /// <summary>
        /// Each row gets the timestamp, the time since the configured start and the time since the
        /// most recent "Flushing" event. flushTime carries over between iterations. For example,
        /// with a start of 10:00, flushing at 10:30 and a row at 11:15:20, the row shows 01:15:20
        /// and 00:45:20. Rows before the first flushing leave the last cell empty.
        /// </summary>
        private void writeMeasuringDataBlocks(CsvFileWriter csvFileWriter)
        {
            DateTime startTime = loggingConfiguration.StartDateTime;
            DateTime? flushTime = null;
            foreach (WeldetixMeasuringData itemData in measuringData)
            {
                var elapsedTime = itemData.Timestamp - startTime;

                int eventIdx = -1;
                // The loop only needs to know whether any event is "Flushing". eventIdx ends as
                // the last matching index, or -1 if there is none.
                for (int idx = 0; idx < itemData.Events.Count; idx++)
                {
                    // Casting a null token to JObject yields null, which the next line skips.
                    var eventData = (JObject)itemData.Events[idx];
                    if (eventData == null) continue;
                    var eventType = eventData.GetValue("Event");
                    if (eventType == null) continue;
                    if (eventType.ToString() == "Flushing")
                    {
                        eventIdx = idx;
                    }
                }

                if (eventIdx != -1)
                {
                    flushTime = itemData.Timestamp;
                }

                if (itemData.Comment != null)
                {
                    // The item's own Comment is rewritten, so the caller's objects keep the
                    // "/"-joined text afterwards. Removing '\r' turns "\r\n" into a single "/".
                    itemData.Comment = itemData.Comment.Replace("\n", "/");
                    itemData.Comment = itemData.Comment.Replace("\r", string.Empty);
                }

                var csvRow = new CsvRow
                {
                    itemData.Timestamp.ToUiCultureString(),
                    ToCsvTimeSpanString(elapsedTime),
                    ToCsvTimeSpanString(flushTime, itemData.Timestamp)
                };


                if (!isSensorLogging)
                {
                    // A null comment gives the cell "".
                    csvRow.Add("\"" + itemData.Comment + "\"");
                }

                csvRow.AddRange(new List<string>
                {
                    itemData.ConductivityValue,
                    itemData.PermittivityValue,
                    itemData.CellDensityValue,
                    itemData.TemperatureValue
                });

                //Check if last measuring data has scanned values
                if (itemData.FScanValues != null && itemData.FScanValues.Count != 0)
                {
                    // Null derived values become empty cells, so the five columns stay in place
                    // before the raw scan values.
                    csvRow.AddRange(new List<string>()
                    {
                        itemData.FcValue ?? string.Empty,
                        itemData.DeltaEps ?? string.Empty,
                        itemData.Alpha ?? string.Empty,
                        itemData.ColeFitR2 ?? string.Empty,
                        itemData.ColeFitRmse ?? string.Empty,
                    });
                    
                    // Scan values are appended as they are, one cell each, in the order stored on
                    // the item.
                    csvRow.AddRange(itemData.FScanValues);
                }
                csvRow.Add(itemData.GetStatusText());
                csvFileWriter.WriteRow(csvRow);
            }
        }

        /// <summary>
        /// Returns an empty string when no flushing has happened yet. Otherwise it formats the span
        /// from from to to.
        /// </summary>
        private string ToCsvTimeSpanString(DateTime? from, DateTime to)
        {
            TimeSpan? elapsedTime = to - from;
            if (from == null)
            {
                return string.Empty;
            }
            else
            {
                return ToCsvTimeSpanString(elapsedTime);
            }
        }

        private string ToCsvTimeSpanString(TimeSpan? elapsedTime)
        {
            if(elapsedTime == null)
            {
                return string.Empty;
            }

            TimeSpan span = (TimeSpan)elapsedTime;
            // Hours come from the floored TotalHours, so spans longer than a day keep counting up.
            // For example, 1 day 2 h 3 min 4 s gives "26:03:04".
            return String.Format("{0:00}:{1:00}:{2:00}", Math.Floor(span.TotalHours), span.Minutes, span.Seconds);
        }
    }

    /// <summary>
    /// Checks that the checksum stored in an MVDA JSON file matches one recomputed from its
    /// contents.
    /// </summary>
    public class MvdaFileController
    {
        public MvdaFileController()
        {
        }
        
        /// <summary>
        /// Deserializes the file, builds the checksum model from it and serializes that with
        /// DecimalJsonConverter. All whitespace is then removed and the checksum is calculated from
        /// the result. Only the first 32 characters of the stored value are compared, ignoring
        /// case. For example, a 40-character stored value passes when its first 32 characters
        /// match, and a stored value shorter than 32 characters always fails.
        /// </summary>
        public bool ValidateChecksumBy(string jsonMvda)
        {
            var fileMvdaModel = JsonConvert.DeserializeObject<MultiVariateDataAnalysisModel>(jsonMvda);
            var checksumStoredInFile = fileMvdaModel.Checksum;
            var mvdaChecksumModelForCalculateChecksum = new MultiVariateDataAnalysisChecksumModel(fileMvdaModel);
            var checksum = ChecksumCalculator.CalculateMvdaFileChecksum(ConvertJsonForChecksumCalculation(mvdaChecksumModelForCalculateChecksum));
            var checksumLength = 32;
            if (checksumStoredInFile.Length < checksumLength)
            {
                return false;
            }
            return String.Equals(checksumStoredInFile.Substring(0, checksumLength), checksum, StringComparison.OrdinalIgnoreCase);
        }

        private string RemoveWhitespaces(string text)
        {
            // \s+ removes whitespace everywhere, including inside JSON string values, so the
            // checksum does not depend on any whitespace.
            return System.Text.RegularExpressions.Regex.Replace(text, @"\s+", String.Empty);
        }

        private string ConvertJsonForChecksumCalculation (MultiVariateDataAnalysisChecksumModel model)
        {
            // DecimalJsonConverter controls how decimals are written. Changing the settings here
            // changes every computed checksum.
            string json = JsonConvert.SerializeObject(model, new DecimalJsonConverter());

            return RemoveWhitespaces(json);
        }
    }
}
