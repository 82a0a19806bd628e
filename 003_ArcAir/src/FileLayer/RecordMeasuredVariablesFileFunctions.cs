/*
 * Writes per-sensor CSV trace files from JSON sent by callers, and keeps one read-only stream open
 * on each sensor's file. SaveStructureToFileByAsync deserializes a TraceFileStructure and writes a
 * product line, an empty line and two header rows. It then opens the sensor's stream.
 * SaveColumnDataToFileByAsync adds one data row per call to the file named in its own JSON, and
 * RemoveFileLockByAsync disposes a sensor's stream. Every public method catches its own
 * exceptions, logs a warning and returns false, so callers see failure only through the result.
 */
using ArcAir.Logging;
using ArcAir.Models.RecordMeasuredVariables;

using Arc.Common.Interfaces;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ArcAir.FileLayer
{
    public class RecordMeasuredVariablesFileFunctions
    {
        private readonly ILoggingAdapter _logger;

        /// <summary>
        /// One open stream per sensor GUID. Every use of the dictionary holds its lock, as the
        /// bound-object calls that reach it run concurrently.
        /// </summary>
        private readonly Dictionary<string, FileStream> _fileStreamDictionary = new Dictionary<string, FileStream>();

        public RecordMeasuredVariablesFileFunctions()
        {
            _logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        #region Methods

        #region Save
        /// <summary>
        /// A JSON literal null deserializes to a null structure. Reading its properties then throws
        /// inside the private overload, which returns false on its own.
        /// </summary>
        public async Task<bool> SaveStructureToFileByAsync(string sensorGuid, string traceFileStructureJson)
        {
            try
            {
                var traceFileStructure = JsonConvert.DeserializeObject<TraceFileStructure>(traceFileStructureJson);

                return await SaveStructureToFileAsync(sensorGuid, traceFileStructure);
            }
            catch (Exception ex)
            {
                _logger.Warning("Exception: {@Message}, {@StackTrace}", ex.Message, ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// The header writer is disposed before the stream is opened, so the header is written out
        /// before AddAndReplaceFileStream holds the file. Awaiting the Task.Run task rethrows any
        /// exception from the worker thread, so the catch below sees IO failures.
        /// </summary>
        private async Task<bool> SaveStructureToFileAsync(string sensorGuid, TraceFileStructure traceFileStructure)
        {
            try
            {
                await Task.Run(() =>
                {
                    using (var csv = new CsvFileWriter(Path.Combine(traceFileStructure.FilePath, traceFileStructure.FileName)))
                    {
                        CreateTraceFileHeader(traceFileStructure.HeaderSection, csv);

                        CreateMeasurementHeader(csv, traceFileStructure.MeasurementColumns);
                    }

                    AddAndReplaceFileStream(sensorGuid, Path.Combine(traceFileStructure.FilePath, traceFileStructure.FileName));
                });

                return true;
            }
            catch (Exception ex)
            {
                _logger.Warning("Exception: {@Message}, {@StackTrace}", ex.Message, ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Saving the structure again for the same GUID disposes the old stream before storing the
        /// new one, so a sensor holds at most one stream here. FileShare.ReadWrite lets other code
        /// open the file for reading or writing while this stream is open. FileMode.Open throws if
        /// the file is absent.
        /// </summary>
        private void AddAndReplaceFileStream(string sensorGuid, string traceFilePath)
        {
            lock (_fileStreamDictionary)
            {
                if (_fileStreamDictionary.ContainsKey(sensorGuid))
                {
                    _fileStreamDictionary[sensorGuid].Dispose();

                    _fileStreamDictionary[sensorGuid] = new FileStream(traceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                else
                {
                    _fileStreamDictionary.Add(sensorGuid, new FileStream(traceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }
            }
        }

        /// <summary>
        /// The first line holds the whole HeaderSection string, and a blank line follows to
        /// separate it from the column headers.
        /// </summary>
        private static void CreateTraceFileHeader(string productName, CsvFileWriter csv)
        {
            csv.WriteLine(productName);

            // empty row
            csv.WriteLine();
        }

        /// <summary>
        /// The unit row gets two blank cells for Timestamp and vt and one cell per measurement
        /// column, but none for the eight fixed trailing names. With three measurement columns, the
        /// description row has 2 + 3 + 8 = 13 cells and the unit row has 5.
        /// </summary>
        private static void CreateMeasurementHeader(CsvFileWriter csv, MeasurementColumn[] columns)
        {
            var measurementDescriptionRow = new CsvRow
            {
                "Timestamp",
                "vt [m/s]"
            };

            var unitRow = new CsvRow
            {
                "",
                ""
            };

            foreach (var measurementColumn in columns)
            {
                measurementDescriptionRow.Add(measurementColumn.Description);

                unitRow.Add(measurementColumn.Unit);
            }

            measurementDescriptionRow.Add("Density Conversion");
            measurementDescriptionRow.Add("InternalTemperatureK");
            measurementDescriptionRow.Add("VerificationStatus");
            measurementDescriptionRow.Add("Differential Pressure Offset [kPa]");
            measurementDescriptionRow.Add("Atmosphere Pressure Offset [kPa]");
            measurementDescriptionRow.Add("Low Flow Calibration Factor");
            measurementDescriptionRow.Add("Low Flow Calibration Base Density");
            measurementDescriptionRow.Add("CRC");

            csv.WriteRow(measurementDescriptionRow);
            csv.WriteRow(unitRow);
        }

        public Task<bool> RemoveFileLockByAsync(string sensorGuid)
        {
            return Task.Run(() =>
            {
                try
                {
                    lock (_fileStreamDictionary)
                    {
                        // The indexer throws KeyNotFoundException for a GUID that was never saved,
                        // and the catch turns that into false. The disposed stream stays in the
                        // dictionary, so a later save for that GUID disposes it again and replaces
                        // it.
                        _fileStreamDictionary[sensorGuid]?.Dispose();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Warning("Exception: {@Message}, {@StackTrace}", ex.Message, ex.StackTrace);

                    return false;
                }
            });
        }
        #endregion

        #region Save Data
        public async Task<bool> SaveColumnDataToFileByAsync(string traceFileDataContentJson)
        {
            try
            {
                var traceFileDataContent = JsonConvert.DeserializeObject<TraceFileDataContent>(traceFileDataContentJson);

                return await SaveColumnDataToFileByAsync(traceFileDataContent);
            }
            catch (Exception ex)
            {
                _logger.Warning("Exception: {@Message}, {@StackTrace}", ex.Message, ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Each call writes one row to whatever file the JSON names, without using the sensor GUID
        /// or the stream dictionary.
        /// </summary>
        private async Task<bool> SaveColumnDataToFileByAsync(TraceFileDataContent traceFileDataContent)
        {
            var success = true;

            try
            {
                await Task.Run(() =>
                {
                    var filePath = Path.Combine(traceFileDataContent.FilePath, traceFileDataContent.FileName);

                    using (var csv = new CsvFileWriter(filePath, true))
                    {
                        WriteLine(csv, traceFileDataContent.ColumnData);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Warning("Exception: {@Message}, {@StackTrace}", ex.Message, ex.StackTrace);

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Cells are written in ColumnData order, with no check that their count matches the
        /// header.
        /// </summary>
        private static void WriteLine(CsvFileWriter csv, string[] content)
        {
            var row = new CsvRow();
            row.AddRange(content);

            csv.WriteRow(row);
        }
        #endregion

        #endregion
    }
}
