/*
 * Writes an experiment export as an Excel workbook with the OpenXML SDK, streaming each worksheet
 * through an OpenXmlWriter. Calls on one instance run in order: CreateExcel opens the package and
 * its styles. Then, for each sheet, StartWriteSheet, the Add methods, EndWriteSheet and
 * GetWorkSheetPartId run, with the id read before the next sheet starts. WriteSheetName then
 * registers the sheets and CloseDocument saves. The first sheet holds two-cell label/value rows,
 * and AddDataToSheet1 also stores the sensor flags and Pmc1 name that the second sheet branches
 * on. The second sheet is a table whose header columns from AddHeader2ndSheet must line up
 * one-for-one with the cells AddData2ndSheet writes per sample.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ArcAir.Models;
using Arc.Common.Interfaces;
using ArcAir.Common;
using Arc.Common.Util;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using Arc.Communication.Common.Data;

namespace ArcAir.FileLayer.Excel
{
    /// <summary>
    /// One instance holds the state of one export. The export time is fixed at construction, and
    /// the note-time dictionary and the sensor flags are kept across calls, so a new instance
    /// starts clean.
    /// </summary>
    public class ExcelFileHandler
    {
        #region Common

        private readonly ILoggingAdapter _logger;
        /// <summary>
        /// Package opened by CreateExcel. Every other public method dereferences it, so CreateExcel
        /// must have succeeded first; CloseDocument disposes it.
        /// </summary>
        private SpreadsheetDocument _spreadsheetDocument;
        /// <summary>
        /// Next row number for the current sheet. StartWriteSheet resets it to 1, and each row
        /// writer stamps it into the row and then increments it. Rows are therefore numbered 1, 2,
        /// 3 with no gaps, blank rows included.
        /// </summary>
        private uint _rowIndex;
        /// <summary>
        /// Worksheet part of the sheet being written. Each StartWriteSheet replaces it, which is
        /// why GetWorkSheetPartId has to be read before the next sheet starts.
        /// </summary>
        private WorksheetPart _worksheetPart;
        /// <summary>
        /// Captured once in the constructor, so the export-date row shows the same value on every
        /// sheet, however long the export takes.
        /// </summary>
        private readonly DateTime _dateTimeNowUtc;
        /// <summary>
        /// The three sensor flags and _pmc1Name are set only by AddDataToSheet1 and read by the
        /// second-sheet methods, so that call must come first on this instance. Without it all
        /// flags are false and the default column layout is used.
        /// </summary>
        private bool _isWeldetixIndicator;
        private bool _isDencyteeIndicator;
        private bool _isGlucoseIndicator;
        private string _pmc1Name;
        /// <summary>
        /// Streaming writer for the current worksheet, opened by StartWriteSheet and closed by
        /// EndWriteSheet. All row methods write through it, so they are valid only between those
        /// two calls.
        /// </summary>
        private OpenXmlWriter _writer;
        /// <summary>
        /// Maps a sample Guid to the local time of its latest temperature note. Because it is an
        /// instance field, entries from one AddDataToSheet2 call are still present in later calls
        /// on the same handler.
        /// </summary>
        private readonly Dictionary<string, DateTime?> _noteTemperatureDic = new Dictionary<string, DateTime?>();

        public ExcelFileHandler()
        {
            _logger = Logging.LoggingFactory.Instance.GetLoggingAdapter(GetType());
            _dateTimeNowUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Creates the package at path with a workbook part and the stylesheet, and reports the
        /// outcome as a LanguageCode message instead of throwing. It returns MessageSuccess, or
        /// MessageUnauthorizedAccess when access is denied, or MsgWorkBookIsNull for any other
        /// failure, which is logged.
        /// </summary>
        public string CreateExcel(string path)
        {
            try
            {
                _spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
                if (_spreadsheetDocument == null)
                {
                    return LanguageCode.MsgWorkBookIsNull;
                }

                // The workbook part must exist before the styles part and the worksheet parts can
                // be added under it.
                _spreadsheetDocument.AddWorkbookPart();

                // add style
                var styles = _spreadsheetDocument.WorkbookPart.AddNewPart<WorkbookStylesPart>();
                // The style indexes that WriteCell writes refer into this stylesheet, so it has to
                // be in place before any sheet is written.
                styles.Stylesheet = GetStylesheet();
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denied is logged only as a warning with its message and gets its own
                // return code, unlike other failures.
                _logger.Warning(LanguageCode.MessageErrorAccessFile, ex.Message);
                return LanguageCode.MessageUnauthorizedAccess;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return LanguageCode.MsgWorkBookIsNull;
            }
            return LanguageCode.MessageSuccess;
        }

        /// <summary>
        /// Returns the relationship id that links the current worksheet part to the workbook;
        /// WriteSheetName needs one per sheet. It reflects the last StartWriteSheet, so collect it
        /// before starting the next sheet.
        /// </summary>
        public string GetWorkSheetPartId()
        {
            return _spreadsheetDocument.WorkbookPart.GetIdOfPart(_worksheetPart);
        }

        /// <summary>
        /// Adds a new worksheet part and opens Worksheet and then SheetData on a fresh writer. Rows
        /// can be written only after this call and before EndWriteSheet.
        /// </summary>
        public void StartWriteSheet()
        {
            _rowIndex = 1;
            _worksheetPart = _spreadsheetDocument.WorkbookPart.AddNewPart<WorksheetPart>();
            _writer = OpenXmlWriter.Create(_worksheetPart);
            _writer.WriteStartElement(new Worksheet());
            _writer.WriteStartElement(new SheetData());
        }

        /// <summary>
        /// Closes SheetData and then Worksheet, the reverse of the order StartWriteSheet opened
        /// them, then closes the writer so the part's XML is complete.
        /// </summary>
        public void EndWriteSheet()
        {
            //end sheetdata
            _writer.WriteEndElement();

            //end worksheet
            _writer.WriteEndElement();

            _writer.Close();
        }

        /// <summary>
        /// Writes the workbook's Sheets list in one pass. Entry i pairs sheetNames[i] with
        /// sheetIds[i] and the part id worksheetPartIds[i] from GetWorkSheetPartId. All three lists
        /// are read by the same index, so the two id lists need at least as many entries as
        /// sheetNames. Sheets appear in list order.
        /// </summary>
        public void WriteSheetName(List<string> sheetNames, List<uint> sheetIds, List<string> worksheetPartIds)
        {
            // A separate writer is opened on the workbook part itself, because _writer belongs to
            // a worksheet part.
            var workbookWriter = OpenXmlWriter.Create(_spreadsheetDocument.WorkbookPart);
            workbookWriter.WriteStartElement(new Workbook());
            workbookWriter.WriteStartElement(new Sheets());
            for (var i = 0; i < sheetNames.Count; i++)
            {
                workbookWriter.WriteElement(new Sheet
                {
                    Name = sheetNames[i],
                    SheetId = sheetIds[i],
                    Id = worksheetPartIds[i]
                });
            }

            workbookWriter.WriteEndElement();
            workbookWriter.WriteEndElement();
            workbookWriter.Close();
        }

        /// <summary>
        /// Disposing the package saves and closes it, so this comes after every EndWriteSheet and
        /// after WriteSheetName.
        /// </summary>
        public void CloseDocument()
        {
            _spreadsheetDocument.Dispose();
        }

        /// <summary>
        /// Fills the first sheet in a fixed order: the overview block, the events block and the
        /// sensor block, each followed by a blank row, and last a single label row for performed
        /// events. It must run before the second-sheet methods, because it stores the sensor flags
        /// and the Pmc1 name they use.
        /// </summary>
        public void AddDataToSheet1(ExperimentDataForExport data)
        {
            _isWeldetixIndicator = data.IsWeldetixSensor;
            _isDencyteeIndicator = data.IsDencyteeSensor;
            _isGlucoseIndicator = data.IsGlucoseSensor;
            _pmc1Name = data.Pmc1Name;

            //1. export Experiment Overview
            AddHeaderSheet1(
                experiment: data.Experiment,
                tabIndex: data.TabIndex,
                softwareVersion: data.SoftwareVersion,
                userMode: data.UserMode,
                experimentStartExtraData: data.ExperimentStartExtraData);

            //2. export Experimental Events Performed
            AddDataSheet1(data.Experiment, events: data.Events);

            //3. export Sensor (dropdown)
            AddDataSheet1(experiment: data.Experiment, tabIndex: data.TabIndex);

            //end of Sheet 1
            AddEventsPerformedRow();
        }
        /// <summary>
        /// Public entry for the second sheet's header row. It writes nothing when
        /// experimentSensorDatas is null or empty.
        /// </summary>
        public void AddExperimentDataHeader(int tabIndex, List<ExperimentSensorData> experimentSensorDatas, WeldetixData weldetixData, List<DencyteeData> dencyteeDatas, List<GlucoseData> glucoseDatas, Sensor sensor)
        {
            AddHeader2ndSheet(tabIndex, experimentSensorDatas, weldetixData, dencyteeDatas, glucoseDatas, sensor);
        }

        /// <summary>
        /// Public entry that writes one second-sheet row per sample. Call it after
        /// AddExperimentDataHeader so the cells fall under matching headers.
        /// </summary>
        public void AddDataToSheet2(
            List<ExperimentSensorData> experimentSensorDataList, 
            List<Event> events, 
            WeldetixData weldetixData, 
            List<DencyteeData> dencyteeDatas, 
            List<GlucoseData> glucoseDatas,
            DateTime experimentStartDate)
        {
            AddData2ndSheet(experimentSensorDataList, events, weldetixData, dencyteeDatas, glucoseDatas, experimentStartDate);
        }

        /// <summary>
        /// Writes one cell with a style index and a type. The cell is positional, because no
        /// reference is written. If formatting throws, the error is logged and no cell is written, so
        /// the later cells of the row shift left by one column.
        /// </summary>
        private void WriteCell(CellValues dataType, string value, OpenXmlWriter writer)
        {
            try
            {
                var listAttributes = new List<OpenXmlAttribute>();
                // For Number cells, an empty value is replaced by EmptyText so the cell never goes
                // out without content, and the type attribute marks the cell as numeric.
                if (dataType == CellValues.Number)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = LanguageCode.EmptyText;
                    }
                    listAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetStyleIdLb, null, LanguageCode.AttributeValueStyle1));
                    listAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetTypeLb, null, LanguageCode.SpreadsheetCellValueNumberLb));
                    writer.WriteStartElement(new Cell(), listAttributes);
                    writer.WriteElement(new CellValue(value));
                    writer.WriteEndElement();
                }
                else if (dataType == CellValues.Date)
                {
                    listAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetStyleIdLb, null, LanguageCode.AttributeValueStyle2));
                    listAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetTypeLb, null, LanguageCode.SpreadsheetCellValueDateLb));
                    // The date string is parsed, converted to UTC and stored as an OLE Automation
                    // serial. For example, noon on 1 January 2000 becomes 36526.5. Whether the
                    // shown time moves depends on the Kind that ToDateTime returns. It is parsed
                    // before the cell is opened, so a value that does not parse leaves no open cell.
                    var date = value.ToDateTime();
                    writer.WriteStartElement(new Cell(), listAttributes);
                    date = date.ToUniversalTime();
                    writer.WriteElement(new CellValue(date.ToOADate()));
                    writer.WriteEndElement();
                }
                else
                {
                    // Every other type, String included, gets the third style and no type
                    // attribute, and the value is written as the cell text.
                    listAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetStyleIdLb, null, LanguageCode.AttributeValueStyle3));
                    writer.WriteStartElement(new Cell(), listAttributes);
                    writer.WriteElement(new CellValue(value));
                    writer.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                // The failed value and its type are logged, and the export continues with the next
                // cell.
                _logger.Error(ex, string.Format(LanguageCode.ErrorMessageReadCellValue, value, dataType));
            }

        }

        /// <summary>
        /// Builds a minimal stylesheet: one default font, fill, border and cell-style format, plus
        /// three cell formats. Index 0 is the default, index 1 applies the percent format with id
        /// 166, and index 2 the date format with id 165. Both ids are above 163, the highest
        /// built-in SpreadsheetML number-format id, so they can be custom.
        /// </summary>
        private Stylesheet GetStylesheet()
        {
            var numbers = new NumberingFormat
            {
                NumberFormatId = 165,
                FormatCode = LanguageCode.DateFormat
            };
            var percent = new NumberingFormat
            {
                NumberFormatId = 166,
                FormatCode = LanguageCode.PercentFormat
            };

            var stylesheet = new Stylesheet();
            stylesheet.Fonts = new Fonts(new DocumentFormat.OpenXml.Spreadsheet.Font());
            stylesheet.Fills = new Fills(new DocumentFormat.OpenXml.Spreadsheet.Fill());
            stylesheet.Borders = new Borders(new DocumentFormat.OpenXml.Spreadsheet.Border());
            stylesheet.CellStyleFormats = new CellStyleFormats(new CellFormat());
            // The position of each CellFormat is its style index, so reordering this list changes
            // how the style attributes already written will render.
            stylesheet.CellFormats = new CellFormats(
                new CellFormat(),
                new CellFormat { NumberFormatId = percent.NumberFormatId, ApplyNumberFormat = true },
                new CellFormat { NumberFormatId = numbers.NumberFormatId, ApplyNumberFormat = true }
                );
            // Both custom formats are listed here so the cell formats that refer to their ids
            // resolve.
            stylesheet.NumberingFormats = new NumberingFormats(new OpenXmlElement[] { percent, numbers });
            return stylesheet;
        }

        #endregion

        #region Experiment Overview

        /// <summary>
        /// Export overview data of experiment
        /// </summary>
        private void AddHeaderSheet1(
            Experiment experiment,
            int tabIndex,
            string softwareVersion,
            string userMode,
            List<ExperimentStartExtraData> experimentStartExtraData)
        {
            // Only the first extra-data record is used. With no record, firmware version and
            // connection type stay empty and all three sensor-kind flags stay false, so none of
            // the optional sensor rows below are added.
            bool isExtraData = experimentStartExtraData != null && experimentStartExtraData.Count > 0;
            string firmwareVersion = string.Empty;
            string connectionType = string.Empty;
            bool isWeldetixAdvanced = false;
            bool isWeldetixEnhanced = false;
            bool isWeldetixSensor = false;
            ExperimentStartExtraData newExperimentStartExtraData = new ExperimentStartExtraData();
            if (isExtraData)
            {
                newExperimentStartExtraData = experimentStartExtraData[0];
                firmwareVersion = newExperimentStartExtraData.FirmwareVersion;
                connectionType = newExperimentStartExtraData.ConnectionType;
                isWeldetixAdvanced = newExperimentStartExtraData.IsWeldetixAdvanced;
                isWeldetixEnhanced = newExperimentStartExtraData.SensorType == SensorType.WeldetixSensorEnhanced;
                isWeldetixSensor = newExperimentStartExtraData.SensorType == SensorType.WeldetixSensor;
            }

            // Base overview rows, each a label cell and a value cell. Date values are passed as
            // UI-culture strings and parsed back by ToDateTime in WriteCell, so both conversions
            // must agree or the value cell is dropped and logged. An empty comment is shown as
            // BlankText.
            var data = new List<DictionaryRow>
            {
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverview, Cell2Type = CellValues.String, Cell2Value = string.Empty },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.NameLabel, Cell2Type = CellValues.String, Cell2Value = experiment.BatchName },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelExperimentStart, Cell2Type = CellValues.Date, Cell2Value = experiment.StartDate.ToUiCultureString() },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelExportDate, Cell2Type = CellValues.Date, Cell2Value = _dateTimeNowUtc.ToUiCultureString() },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelSoftwareVersion, Cell2Type = CellValues.String, Cell2Value = softwareVersion },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelFirmwareVersion, Cell2Type = CellValues.String, Cell2Value = firmwareVersion },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelConnectionType, Cell2Type = CellValues.String, Cell2Value = connectionType },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelApplicationName, Cell2Type = CellValues.String, Cell2Value = LanguageCode.ApplicationName },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSamplingTime, Cell2Type = CellValues.String, Cell2Value = string.Format(LanguageCode.SamplingTimeFormat, experiment.SamplingTime) },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExcelUserMode, Cell2Type = CellValues.String, Cell2Value = userMode },
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewComment, Cell2Type = CellValues.String, Cell2Value = string.IsNullOrEmpty(experiment.Comment) ? LanguageCode.BlankText : experiment.Comment }
            };

            // Optional rows depend on the sensor kind. The WeldetixSensor type adds serial number,
            // offset, checksum, correlation date, cell mode, fc, fhigh and filter setting. The
            // advanced flag adds the cell factor, and advanced or enhanced adds the correlation
            // model. Rows are appended in the order of these blocks.
            if (isWeldetixSensor)
            {
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorSerialNumber, Cell2Type = CellValues.String, Cell2Value = newExperimentStartExtraData.SerialNumber });
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorOffset, Cell2Type = CellValues.Number, Cell2Value = ExportHelper.ConvertFloatToString(newExperimentStartExtraData.Offset) });
            }

            if (isWeldetixAdvanced)
            {
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorCellFactor, Cell2Type = CellValues.Number, Cell2Value = ExportHelper.ConvertFloatToString(newExperimentStartExtraData.CellFactor) });
            }

            if (isWeldetixAdvanced || isWeldetixEnhanced)
            {
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorCorrelationModel, Cell2Type = CellValues.String, Cell2Value = newExperimentStartExtraData.CorrelationModel });
            }

            if (isWeldetixSensor)
            {
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorCorrelationChecksum, Cell2Type = CellValues.String, Cell2Value = newExperimentStartExtraData.ChecksumValue });
            }

            if (isWeldetixSensor)
            {
                // The null-conditional call leaves the string null when no creation date is set,
                // and the row is still added as a Date cell.
                string creationDateOfCorrelationModel = newExperimentStartExtraData.CreationDateOfCorrelationModel?.ToUiCultureString();
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorCorrelationDate, Cell2Type = CellValues.Date, Cell2Value = creationDateOfCorrelationModel });
            }

            if (isWeldetixSensor)
            {
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorCellMode, Cell2Type = CellValues.String, Cell2Value = newExperimentStartExtraData.CellTypeMode });
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorFcValue, Cell2Type = CellValues.String, Cell2Value = string.Format(LanguageCode.ValueWithUnitFormat, newExperimentStartExtraData.FcValue, newExperimentStartExtraData.FcUnit) });
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorFhighValue, Cell2Type = CellValues.String, Cell2Value = string.Format(LanguageCode.ValueWithUnitFormat, newExperimentStartExtraData.FHighValue, newExperimentStartExtraData.FHighUnit) });
                data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewSensorFilterSetting, Cell2Type = CellValues.String, Cell2Value = ConvertFilterSetting(newExperimentStartExtraData.MovingAverage) });
            }

            // Rows are written, then a blank row separates this block from the events block.
            AddRows(data);
            AddEmptyRow();
        }

        /// <summary>
        /// Maps the moving-average setting to a label. Null gives an empty string, and 1, 32, 64
        /// and 128 map to their sample labels. Any other value falls through to "No " plus the
        /// number, so 16 gives "No 16".
        /// </summary>
        private string ConvertFilterSetting(int? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }
            else
            {
                switch (value)
                {
                    case 1:
                        return LanguageCode.Samples1Hour;

                    case 32:
                        return LanguageCode.Samples30Min;

                    case 64:
                        return LanguageCode.Samples15Min;

                    case 128:
                        return LanguageCode.Samples5Min;
                }
            }
            return $"No {value}";
        }

        #endregion

        #region Sensor (dropdown value)

        /// <summary>
        /// Writes the measuring point of the selected sensor and the experiment's temperature
        /// sensor, then a blank row. tabIndex is 1-based: tab 2 reads Sensors[1] and is also the
        /// number formatted into the label.
        /// </summary>
        private void AddDataSheet1(Experiment experiment, int tabIndex)
        {
            var sheet1Data = new List<DictionaryRow>();
            sheet1Data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = string.Format(LanguageCode.ExperimentOverviewMeasuringPointSensor, tabIndex), Cell2Type = CellValues.String, Cell2Value = experiment.Sensors[tabIndex - 1].MeasuringPoint });
            sheet1Data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentOverviewTemperatureSensor, Cell2Type = CellValues.String, Cell2Value = experiment.TemperatureSensor });
            AddRows(sheet1Data);
            AddEmptyRow();
        }
        #endregion
        #region Experimental Events Performed

        /// <summary>
        /// Writes only the performed-events label row. No blank row follows, since AddDataToSheet1
        /// calls this last.
        /// </summary>
        private void AddEventsPerformedRow()
        {
            var data = new List<DictionaryRow>();
            data.Add(new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentalEventsPerformed, Cell2Type = CellValues.String, Cell2Value = string.Empty });
            AddRows(data);
        }

        /// <summary>
        /// Writes a header row, then one row per event, with the event time as a Date cell and a
        /// display name. A null events list gives only the header. Events are sorted by EventTime,
        /// and OrderBy is stable, so events with equal times keep their input order.
        /// </summary>
        private void AddDataSheet1(Experiment experiment, List<Event> events)
        {
            var data = new List<DictionaryRow>
            {
                //header
                new DictionaryRow { Cell1Type = CellValues.String, Cell1Value = LanguageCode.ExperimentalEvents, Cell2Type = CellValues.String, Cell2Value = string.Empty }
            };

            //data
            events = events ?? new List<Event>();
            foreach (var experimentEvent in events.OrderBy(x => x.EventTime))
            {
                string eventName;

                // The first five names are compared ignoring case and shown as the bare name.
                // Everything else is formatted with the event value.
                var eventNameLower = experimentEvent.EventName.ToLower();
                if (eventNameLower.Equals(LanguageCode.ConditionEvent.ToLower()) || eventNameLower.Equals(LanguageCode.RevisionEvent.ToLower()) ||
                     eventNameLower.Equals(LanguageCode.ExperimentBeginEvent.ToLower()) || eventNameLower.Equals(LanguageCode.ExperimentEndEvent.ToLower())
                     || eventNameLower.Equals(LanguageCode.AbortExperimentSamplePumpEvent.ToLower()))
                {
                    eventName = experimentEvent.EventName;
                }
                else if (experimentEvent.EventName == LanguageCode.ExperimentEndTemperatureEvent
                    || experimentEvent.EventName == LanguageCode.ExperimentEndTooHotErrorEvent
                    || experimentEvent.EventName == LanguageCode.TooLowTemperatureError)
                {
                    // This group is matched with exact, case-sensitive comparison, unlike the
                    // group above, so a name that differs only in case falls to the default
                    // ExcelEventNames format.
                    eventName = string.Format(LanguageCode.ExcelEventNames1, experimentEvent.EventName, experimentEvent.EventValue);
                }
                else
                {
                    eventName = string.Format(LanguageCode.ExcelEventNames, experimentEvent.EventName, experimentEvent.EventValue);
                }

                // The event time goes in as a UI-culture string and becomes an OLE date serial in
                // WriteCell.
                var dicData = new DictionaryRow
                {
                    Cell1Type = CellValues.Date,
                    Cell2Type = CellValues.String,
                    Cell1Value = experimentEvent.EventTime.ToUiCultureString(),
                    Cell2Value = eventName
                };
                data.Add(dicData);
            }

            AddRows(data);
            AddEmptyRow();
        }

        /// <summary>
        /// Writes a row with one blank cell so the gap gets its own row number and later rows stay
        /// in sequence. The number is stamped before _rowIndex advances.
        /// </summary>
        private void AddEmptyRow()
        {
            var attributes = new List<OpenXmlAttribute>();
            attributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetRowLb, null, _rowIndex.ToString()));
            _writer.WriteStartElement(new Row(), attributes);
            _rowIndex++;
            var cellAttributes = new List<OpenXmlAttribute>();
            cellAttributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetStyleIdLb, null, LanguageCode.AttributeValueStyle3));
            _writer.WriteStartElement(new Cell(), cellAttributes);
            _writer.WriteElement(new CellValue(string.Empty));
            _writer.WriteEndElement();
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Writes each entry as its own row of two cells. If WriteCell logs a failure, that row has
        /// fewer cells. An empty list writes nothing and leaves _rowIndex unchanged.
        /// </summary>
        private void AddRows(List<DictionaryRow> rows)
        {
            foreach (var row in rows)
            {
                var attributes = new List<OpenXmlAttribute>();
                attributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetRowLb, null, _rowIndex.ToString()));
                _writer.WriteStartElement(new Row(), attributes);
                _rowIndex++;
                WriteCell(row.Cell1Type, row.Cell1Value, _writer);
                WriteCell(row.Cell2Type, row.Cell2Value, _writer);
                _writer.WriteEndElement();
            }
        }
        #endregion
        #region 2nd sheet
        /// <summary>
        /// Writes one row with one cell per tuple, in list order; the second sheet's header row
        /// goes through here. An empty list still writes an empty row and uses up a row number.
        /// </summary>
        private void AddEmptyRowList(List<Tuple<string, CellValues>> data)
        {
            var attributesTemp = new List<OpenXmlAttribute>();
            attributesTemp.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetRowLb, null, _rowIndex.ToString()));
            _writer.WriteStartElement(new Row(), attributesTemp);
            _rowIndex++;
            //data
            foreach (var d in data)
            {
                WriteCell(d.Item2, d.Item1, _writer);
            }
            //end Row
            _writer.WriteEndElement();
        }
        /// <summary>
        /// Builds the second-sheet header as an ordered column list and writes it as one row. The
        /// layout follows the flags from AddDataToSheet1, with Weldetix checked first: four fixed
        /// columns, then value columns, then temperature-related columns, then status and notes
        /// where the type has them. Each branch has a counterpart in AddData2ndSheet and its
        /// helpers that must write the same number of cells in the same order.
        /// </summary>
        private void AddHeader2ndSheet(int tabIndex, List<ExperimentSensorData> experimentSensorDatas, Arc.Communication.Common.Data.WeldetixData weldetixData, List<Arc.Communication.Common.Data.DencyteeData> dencyteeDatas, List<Arc.Communication.Common.Data.GlucoseData> glucoseDatas, Sensor sensor)
        {
            if (experimentSensorDatas == null || experimentSensorDatas.Count == 0)
            {
                return;
            }

            var pmc6Unit = sensor.Pmc6Unit;
            var pmc1Unit = sensor.Pmc1Unit;
            // Item1 is the Pmc6 unit, used for every temperature column. Item2 is the Pmc1 unit,
            // used for the primary value column.
            var temperatureUnit = new Tuple<string, string>(pmc6Unit, pmc1Unit);

            // The four fixed columns match the first four cells of each data row: the timestamp,
            // the time since experiment start, the CalTimePassed value (time since the last
            // temperature note), and the event text.
            var data = new List<Tuple<string, CellValues>>()
            {
                new Tuple<string, CellValues>(LanguageCode.ExperimentDataTimestamp, CellValues.String),
                new Tuple<string, CellValues>(LanguageCode.ExperimentDataTimePassed, CellValues.String),
                new Tuple<string, CellValues>(LanguageCode.ExperimentDataTimeRemaining, CellValues.String),
                new Tuple<string, CellValues>(LanguageCode.ExportMeasurementDataEvent, CellValues.String)
            };

            // For Weldetix the value columns are conductivity, permittivity and the electrical
            // parameter in the Pmc1 unit, matching WriteWeldetixValueCell.
            if (_isWeldetixIndicator)
            {
                AddInccyte(data: data, weldetixData: weldetixData, temperatureUnit: temperatureUnit);
            }
            else
            {
                // In the non-Weldetix case the primary value column comes before the Dencytee
                // columns. This matches the order in WriteWeldetixValueCell.
                data.Add(new Tuple<string, CellValues>(_pmc1Name + LanguageCode.ExperimentDataChannelValues + temperatureUnit.Item2 + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));

                //Dencytee
                if (_isDencyteeIndicator)
                {
                    AddDencytee(data: data, dencyteeDatas: dencyteeDatas);
                }
            }

            // Weldetix appends temperature, the optional Fscan columns, status and notes. Glucose
            // replaces this tail with its own list, which has no status column, and any other type
            // gets temperature, status and notes.
            if (_isWeldetixIndicator)
            {
                AddInccyteTemperature(data: data, weldetixData: weldetixData, temperatureUnit: temperatureUnit);

                data.AddRange(new List<Tuple<string, CellValues>>()
                {
                    new Tuple<string, CellValues>(LanguageCode.SensorDataSensorStatus, CellValues.String),
                    new Tuple<string, CellValues>(LanguageCode.SensorDataNotes, CellValues.String)
                });
            }
            else if (_isGlucoseIndicator)
            {
                //Glucose
                AddGlucoseTemperature(data: data, glucoseDatas: glucoseDatas, temperatureUnit: temperatureUnit);
            }
            else
            {
                data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataTemperature + temperatureUnit.Item1 + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
                data.AddRange(new List<Tuple<string, CellValues>>()
                {
                    new Tuple<string, CellValues>(LanguageCode.SensorDataSensorStatus, CellValues.String),
                    new Tuple<string, CellValues>(LanguageCode.SensorDataNotes, CellValues.String)
                });
            }
            AddEmptyRowList(data);
        }

        /// <summary>
        /// Adds the transmission and reflection headers. Their units come from the first Dencytee
        /// record only. With no records both units are empty, but the two columns are still added,
        /// so the column count does not depend on the data.
        /// </summary>
        private static void AddDencytee(ICollection<Tuple<string, CellValues>> data, List<DencyteeData> dencyteeDatas)
        {
            var transmissionUnit = string.Empty;
            var reflectionUnit = string.Empty;
            if (dencyteeDatas != null && dencyteeDatas.Count > 0)
            {
                transmissionUnit = dencyteeDatas[0].TransmissionUnit;
                reflectionUnit = dencyteeDatas[0].ReflectionUnit;
            }

            data.Add(new Tuple<string, CellValues>(LanguageCode.ExcelHeaderDataTransmission + transmissionUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExcelHeaderDataReflection + reflectionUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
        }

        /// <summary>
        /// Adds the two channel headers with units looked up by channel number, then the
        /// electrical-parameter header with the Pmc1 unit. weldetixData must not be null.
        /// </summary>
        private static void AddInccyte(ICollection<Tuple<string, CellValues>> data, Arc.Communication.Common.Data.WeldetixData weldetixData, Tuple<string, string> temperatureUnit)
        {
            var channel2Unit = weldetixData.GetMeasurementChannelUnit(MeasurementChannelNumber.Conductivity);
            var channel12Unit = weldetixData.GetMeasurementChannelUnit(MeasurementChannelNumber.Permittivity);
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataWeldetixChannel2 + channel2Unit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataWeldetixChannel12 + channel12Unit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataElectricalParameters + temperatureUnit.Item2 + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
        }

        /// <summary>
        /// The five Fscan-related headers here line up with channels 8, 9, 7, 10 and 11 in
        /// WriteWeldetixCell. After them comes one column per frequency.
        /// </summary>
        private static void AddInccyteTemperature(ICollection<Tuple<string, CellValues>> data, Arc.Communication.Common.Data.WeldetixData weldetixData, Tuple<string, string> temperatureUnit)
        {
            // Temperature is always added. The Fscan columns after it are added only when scan
            // values exist, the same test as hasFScanValues in AddData2ndSheet.
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataTemperature + temperatureUnit.Item1 + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));

            if (weldetixData.FScanValues == null || weldetixData.FScanValues.Count == 0)
            {
                return;
            }

            data.Add(new Tuple<string, CellValues>("fc", CellValues.String));
            data.Add(new Tuple<string, CellValues>("Eps. Difference", CellValues.String));
            data.Add(new Tuple<string, CellValues>("Alpha", CellValues.String));
            data.Add(new Tuple<string, CellValues>("R2", CellValues.String));
            data.Add(new Tuple<string, CellValues>("RMSE", CellValues.String));

            // The per-frequency columns are made from the first scan (the values of the first
            // timestamp). WriteWeldetixCell also sizes its placeholder cells from that same scan.
            var fScanValues = weldetixData.FScanValues.GroupBy(x => x.Timestamp).ElementAt(0);
            if (!fScanValues.Any())
            {
                return;
            }

            foreach (var fscanValue in fScanValues)
            {
                if (fscanValue != null)
                {
                    // The frequency is rounded to a whole number and shown with its unit, or MHz
                    // when none is set, so 12.6 with no unit gives "13 [MHz]". Math.Round rounds
                    // halves to even, so 2.5 gives 2.
                    data.Add(
                        new Tuple<string, CellValues>(
                        $"{(int)Math.Round(fscanValue.Frequency.Value)} [{(fscanValue.FrequencyUnit ?? "MHz")}]",
                        CellValues.String));
                }
            }
        }

        /// <summary>
        /// glucoseDatas must not be null here, because FirstOrDefault is called on it directly.
        /// </summary>
        private static void AddGlucoseTemperature(ICollection<Tuple<string, CellValues>> data, IEnumerable<Arc.Communication.Common.Data.GlucoseData> glucoseDatas, Tuple<string, string> temperatureUnit)
        {
            // The lactate column is added only if some record has a Lactate value; WriteGlucoseCell
            // decides its cell the same way (hasLactate).
            var glucoseData = glucoseDatas.FirstOrDefault(x => x.Lactate.HasValue);
            // Each unit is taken from the first record that has a non-empty one and is shared by
            // all four columns of its group. When none is found, the unit part is empty.
            var glucoseATRUnit = glucoseDatas.FirstOrDefault(x => !string.IsNullOrEmpty(x.ATRUnit))?.ATRUnit ?? string.Empty;
            var glucoseREFUnit = glucoseDatas.FirstOrDefault(x => !string.IsNullOrEmpty(x.REFUnit))?.REFUnit ?? string.Empty;

            if (glucoseData != null)
            {
                data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataLactate + glucoseData.LactateUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            }

            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataTemperature + temperatureUnit.Item1 + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseS1, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseS2, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseS3, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseS4, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseATRCC1 + glucoseATRUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseATRCC2 + glucoseATRUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseATRCC3 + glucoseATRUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseATRCC4 + glucoseATRUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseREFCC1 + glucoseREFUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseREFCC2 + glucoseREFUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseREFCC3 + glucoseREFUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseREFCC4 + glucoseREFUnit + LanguageCode.ExperimentDataChannelInParentheses, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseMeasurementWarnings, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseCalibrationWarnings, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseInterfaceWarnings, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseHardwareWarnings, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseMeasurementErrors, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseCalibrationErrors, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseInterfaceErrors, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.ExperimentDataGlucoseHardwareErrors, CellValues.String));
            data.Add(new Tuple<string, CellValues>(LanguageCode.SensorDataNotes, CellValues.String));
        }

        /// <summary>
        /// Returns the time from the temperature note to the sample as hours:minutes:seconds, or an
        /// empty string when no note time is known. Both times are cut to whole seconds before
        /// subtracting. A note at 10:00:00.9 and a sample at 10:00:05.1 give 5 seconds, "00:00:05",
        /// where the raw 4.2 seconds would show 4.
        /// </summary>
        private string CalTimePassed(DateTime? referenceTime, DateTime timePointDt)
        {
            if (!referenceTime.HasValue)
                return string.Empty;
            timePointDt = timePointDt.AddTicks(-(timePointDt.Ticks % TimeSpan.TicksPerSecond));
            var timePassed = timePointDt - referenceTime.Value.AddTicks(-(referenceTime.Value.Ticks % TimeSpan.TicksPerSecond));
            return GetTimeFormat(timePassed);
        }

        /// <summary>
        /// Formats a span with two-digit minutes and seconds. Hours are the floor of TotalHours, so
        /// days roll into hours: 27 h 30 min gives "27:30:00" and 1 h 5 min 3 s gives "01:05:03".
        /// Hours below 10 get one leading zero, and null gives an empty string.
        /// </summary>
        private string GetTimeFormat(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return string.Empty;
            }
            var timeSpan = time.Value;
            string h = timeSpan.TotalHours >= 10 ? Math.Floor(timeSpan.TotalHours).ToString(CultureInfo.InvariantCulture) : $"0{Math.Floor(timeSpan.TotalHours)}";
            string minutes = timeSpan.Minutes < 10 ? $"0{timeSpan.Minutes}" : timeSpan.Minutes.ToString(CultureInfo.InvariantCulture);
            string seconds = timeSpan.Seconds < 10 ? $"0{timeSpan.Seconds}" : timeSpan.Seconds.ToString(CultureInfo.InvariantCulture);
            return $"{h}:{minutes}:{seconds}";
        }

        /// <summary>
        /// Formats the same fields as GetTimeFormat but with no zero padding and no cut to whole
        /// seconds first, so 1 h 5 min 3.7 s gives "1:5:3". Null gives an empty string.
        /// </summary>
        private string CalTimePassedNow(TimeSpan? time)
        {
            if (!time.HasValue)
            {
                return string.Empty;
            }
            var timeSpan = time.Value;
            return $"{Math.Floor(timeSpan.TotalHours)}:{timeSpan.Minutes}:{timeSpan.Seconds}";
        }

        /// <summary>
        /// Writes one row per sample in list order. Each row starts with the four fixed cells and
        /// then branches on the sensor flags, in the order Weldetix, Dencytee, glucose, default,
        /// mirroring the header from AddHeader2ndSheet. events is searched for each sample, so it
        /// must not be null when there are samples.
        /// </summary>
        private void AddData2ndSheet(
            List<ExperimentSensorData> experimentSensorDataList, 
            List<Event> events, 
            WeldetixData weldetixData,
            List<DencyteeData> dencyteeDatas,
            List<GlucoseData> glucoseDatas,
            DateTime experimentStartDate)
        {
            // Declared outside the loop, so a note time found for one sample stays in effect for
            // later samples whose Guid has no entry in _noteTemperatureDic.
            DateTime? temperatureNoteTime = null;
            // weldetixData is dereferenced here for every sensor type, so it must not be null.
            bool hasFScanValues = weldetixData.FScanValues != null && weldetixData.FScanValues.Count != 0;
            // Computed once for all samples, so the lactate cell is written in every row or in
            // none, matching the single header column.
            var hasLactate = glucoseDatas?.FirstOrDefault(x => x.Lactate.HasValue) != null;
            foreach (var experimentSensorData in experimentSensorDataList)
            {
                // This lookup does not depend on the sample. If any note-temperature event exists,
                // every sample is written and none is skipped by the check below.
                var experimentEvent = events.Find(x => x.EventName == LanguageCode.NoteTemperatureEvent);
                // The sample time is parsed with the current culture and converted to local time.
                // It is used for the note dictionary and for both elapsed-time cells.
                var timePoint = DateTime.Parse(experimentSensorData.Timestamp).ToLocalTime();
                if (experimentEvent != null)
                {
                    // Only a sample that carries a temperature note (SaveNote marks it) records its
                    // time. Removing and then adding keeps one entry per Guid, holding the latest
                    // note time, because a duplicate Add would throw.
                    if (!string.IsNullOrEmpty(experimentSensorData.NoteTemperature))
                    {
                        if (_noteTemperatureDic.ContainsKey(experimentSensorData.Guid))
                        {
                            _noteTemperatureDic.Remove(experimentSensorData.Guid);
                        }
                        _noteTemperatureDic.Add(experimentSensorData.Guid, timePoint);
                    }
                }
                else
                {
                    // When there is no note-temperature event, a sample with neither a Pmc1 value
                    // nor a Pmc1 unit gets no row and uses no row number.
                    if (experimentSensorData?.Pmc1Value == null && string.IsNullOrEmpty(experimentSensorData?.Pmc1Unit))
                    {
                        continue;
                    }
                }
                if (_noteTemperatureDic.ContainsKey(experimentSensorData.Guid))
                {
                    temperatureNoteTime = _noteTemperatureDic[experimentSensorData.Guid];
                }
                // A timestamp containing T or t, as in ISO 8601 form, is parsed with the invariant
                // culture, and anything else goes through ToDateTime. Either way it becomes a
                // UI-culture string that WriteCell parses again for the date cell.
                string timestamp = experimentSensorData.Timestamp.ToLower().Contains("t") 
                    ? System.DateTime.Parse(experimentSensorData.Timestamp, CultureInfo.InvariantCulture).ToUiCultureString() 
                    : experimentSensorData.Timestamp.ToDateTime().ToUiCultureString();
                var attributes = new List<OpenXmlAttribute>();

                attributes.Add(new OpenXmlAttribute(LanguageCode.SpreadsheetRowLb, null, _rowIndex.ToString()));
                _writer.WriteStartElement(new Row(), attributes);
                _rowIndex++;

                WriteCell(CellValues.Date, timestamp, _writer);

                // DateTime subtraction ignores Kind, so experimentStartDate must also be local
                // time for this to be the real elapsed time.
                var timePassed = timePoint - experimentStartDate;
                WriteCell(CellValues.String, CalTimePassedNow(timePassed), _writer);
                WriteCell(CellValues.String, CalTimePassed(temperatureNoteTime, timePoint), _writer);

                // The event text joins the sample's notes with each event earlier than it;
                // CreateEvent builds it.
                string eventString = CreateEvent(events, experimentSensorData); 

                WriteCell(CellValues.String, eventString, _writer);

                // For Weldetix the primary value cell shows 0 when the value is missing. The other
                // types pass the nullable value through unchanged.
                var pmc1Value = experimentSensorData.Pmc1Value ?? 0;
                // channels is filled only for Weldetix. The other branches pass null, and their
                // helpers do not read it.
                List<Arc.Communication.Common.Data.MeasurementChannel> channels = null;
                DencyteeData dencyteeData = null;
                GlucoseData glucoseData = null;
                 
                if (_isWeldetixIndicator)
                {
                    // Channel values are looked up by the sample's raw, unparsed timestamp string.
                    channels = weldetixData.GetMeasurementChannelByTimestamp(experimentSensorData.Timestamp);
                    WriteWeldetixValueCell(_writer, weldetixData, dencyteeData, pmc1Value, experimentSensorData.Pmc1Value, channels);
                    // Temperature comes after the value block and before the Fscan block, matching
                    // AddInccyteTemperature, which adds the temperature header first.
                    WriteCell(CellValues.Number, experimentSensorData.TemperatureValue.ConvertFloatToString(), _writer);
                    WriteWeldetixCell(_writer, weldetixData, experimentSensorData.Timestamp, hasFScanValues, channels);
                    WriteCell(CellValues.String, experimentSensorData.SensorStatus, _writer);
                    WriteCell(CellValues.String, experimentSensorData.NoteTemperature, _writer);
                }
                else if (_isDencyteeIndicator)
                {
                    // The sensor records are matched to the sample by its row id (ExperimentDataId).
                    // If there is no match, the cells hold empty values.
                    dencyteeData = dencyteeDatas.Find(x => x.experimentDataId == experimentSensorData.Id);
                    WriteWeldetixValueCell(_writer, weldetixData, dencyteeData, pmc1Value, experimentSensorData.Pmc1Value, channels);
                    WriteCell(CellValues.Number, experimentSensorData.TemperatureValue.ConvertFloatToString(), _writer);
                    WriteCell(CellValues.String, experimentSensorData.SensorStatus, _writer);
                    WriteCell(CellValues.String, experimentSensorData.NoteTemperature, _writer);
                }
                else if (_isGlucoseIndicator)
                {
                    // As for Dencytee, the record is matched by row id. With no match glucoseData
                    // is null and WriteGlucoseCell passes null to each converter. glucoseDatas
                    // must not be null in this branch.
                    glucoseData = glucoseDatas.Find(x => x.ExperimentDataId == experimentSensorData.Id);
                    WriteGlucoseCell(_writer, glucoseData, experimentSensorData, channels, hasLactate);
                }
                else
                {
                    // Default layout: primary value, temperature, status and notes. The Dencytee
                    // flag is false here, so no transmission or reflection cells are written.
                    WriteWeldetixValueCell(_writer, weldetixData, dencyteeData, pmc1Value, experimentSensorData.Pmc1Value, channels);
                    WriteCell(CellValues.Number, experimentSensorData.TemperatureValue.ConvertFloatToString(), _writer);
                    WriteCell(CellValues.String, experimentSensorData.SensorStatus, _writer);
                    WriteCell(CellValues.String, experimentSensorData.NoteTemperature, _writer);
                }
                
                // end Row
                _writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds the event text: the sample's Note, then CondComment after a comma, then each
        /// event earlier than the sample's second as name:value, joined by " -&gt; ". Note "a",
        /// CondComment "b" and one earlier event X with value 3 give "a,b -&gt; X:3". Events are
        /// taken in list order, unsorted, and events in the same second as the sample are left out.
        /// </summary>
        private string CreateEvent(List<Event> events, ExperimentSensorData experimentSensorData)
        {
            string note = experimentSensorData.Note;
            if (!string.IsNullOrEmpty(experimentSensorData.CondComment))
            {
                note = string.IsNullOrEmpty(note) ? experimentSensorData.CondComment : $"{note},{experimentSensorData.CondComment}";
            }
            // IsTimeLower(sample, event) is false only when the sample's second comes after the
            // event's second, so this keeps the events strictly before the sample.
            var experimentEvents = events.FindAll(x => IsTimeLower(experimentSensorData.Timestamp.ToDateTime(), x.EventTime) == false);
            foreach (var experimentEvent in experimentEvents)
            {
                note = string.IsNullOrEmpty(note) ? $"{experimentEvent.EventName}:{experimentEvent.EventValue}" : $"{note} -> {experimentEvent.EventName}:{experimentEvent.EventValue}";
            }

            return note;
        } 

        /// <summary>
        /// Writes the value block that follows the four fixed cells. For Weldetix it writes
        /// conductivity and permittivity from channels via the two-decimal lookup, then the primary
        /// value. Other types get the primary value and, for Dencytee, transmission and reflection,
        /// in the header's order.
        /// </summary>
        private void WriteWeldetixValueCell(OpenXmlWriter writer, WeldetixData weldetixData, DencyteeData dencyteeData, double? pmc1ValueData, double? pmc1Value, List<Arc.Communication.Common.Data.MeasurementChannel> channels)
        {
            if (_isWeldetixIndicator)
            {
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.Conductivity), writer);
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.Permittivity), writer);
                WriteCell(CellValues.Number, pmc1ValueData.ConvertFloatToString(), writer);
            }
            else
            {
                WriteCell(CellValues.Number, pmc1Value.ConvertFloatToString(), writer);
                if (_isDencyteeIndicator)
                {
                    // A missing Dencytee record gives empty strings, which WriteCell turns into
                    // EmptyText number cells, so the columns stay aligned.
                    var transmission = dencyteeData == null ? string.Empty : ExportHelper.ConvertFloatToString(dencyteeData.TransmissionValue);
                    var reflection = dencyteeData == null ? string.Empty : ExportHelper.ConvertFloatToString(dencyteeData.ReflectionValue);
                    WriteCell(CellValues.Number, transmission, writer);
                    WriteCell(CellValues.Number, reflection, writer);
                }
            }
        }

        /// <summary>
        /// Writes the Fscan block only when the header has it, that is, for Weldetix with scan
        /// values present; otherwise it writes nothing. The five fit results come first, then one
        /// permittivity cell per frequency.
        /// </summary>
        private void WriteWeldetixCell(OpenXmlWriter writer, WeldetixData weldetixData, string timestamp, bool hasFScanValues, List<Arc.Communication.Common.Data.MeasurementChannel> channels)
        {
            if (_isWeldetixIndicator && hasFScanValues)
            {
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.Fc), writer);
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.DeltaEps), writer);
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.Alpha), writer);
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.ColeFitR2), writer);
                WriteCell(CellValues.Number, weldetixData.GetMeasurementChannel2DecimalPlaceByChannelNumber(channels, MeasurementChannelNumber.ColeFitRmse), writer);

                // When a sample has no scan values, "not available" cells fill the columns, one
                // per frequency of the first scan, so the row still lines up with the header.
                var fScanValues = weldetixData.GetFScanValuesByTimestamp(timestamp);

                if (fScanValues == null || fScanValues.Count == 0)
                {
                    // The number of placeholders is the size of the first scan group, the same
                    // group that produced the frequency headers.
                    foreach (var fscanValue in weldetixData.FScanValues.GroupBy(x => x.Timestamp).ElementAt(0))
                    {
                        WriteCell(CellValues.Number, LanguageCode.SensorDataViewNA, writer);
                    }
                    return;
                }

                // The sample's scan values are written one cell each, in the order
                // GetFScanValuesByTimestamp returns them.
                foreach (var fscanValue in fScanValues)
                {
                    WriteCell(CellValues.Number, fscanValue.Permittivity.ConvertFloatToString(), writer);
                }
            }
        }

        private void WriteGlucoseCell(OpenXmlWriter writer, GlucoseData glucoseData, ExperimentSensorData experimentSensorDatas, List<Arc.Communication.Common.Data.MeasurementChannel> channels, bool hasLactate)
        {
            // The cells are written in the same order as the headers in AddGlucoseTemperature. The
            // lactate cell is written only when hasLactate is true.
            if (_isGlucoseIndicator)
            {
                // Pmc1 comes first because the header's non-Weldetix branch adds the Pmc1 column
                // before the glucose columns.
                WriteCell(CellValues.Number, experimentSensorDatas.Pmc1Value.ConvertFloatToString(), writer);
                if (hasLactate)
                {
                    WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.Lactate), writer);
                }                
                WriteCell(CellValues.Number, experimentSensorDatas.TemperatureValue.ConvertFloatToString(), _writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.S1Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.S2Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.S3Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.S4Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.ATR1Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.ATR2Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.ATR3Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.ATR4Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.REF1Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.REF2Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.REF3Value), writer);
                WriteCell(CellValues.Number, ExportHelper.ConvertFloatToString(glucoseData?.REF4Value), writer);
                // Warning and error fields are formatted by ToHex8 and written as text cells, not
                // numbers.
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.MeasurementWarnings), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.CalibrationWarnings), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.InterfaceWarnings), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.HardwareWarnings), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.MeasurementErrors), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.CalibrationErrors), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.InterfaceErrors), writer);
                WriteCell(CellValues.String, ExportHelper.ToHex8(glucoseData?.HardwareErrors), writer);
                WriteCell(CellValues.String, experimentSensorDatas.NoteTemperature, _writer);
            }
        }

        /// <summary>
        /// Compares two times to whole-second precision and returns true when s1 is not after s2.
        /// So 10:00:00.2 against 10:00:00.9 is true, and so is the reverse, because both cut to the
        /// same second.
        /// </summary>
        bool IsTimeLower(DateTime s1, DateTime s2)
        {
            // Subtracting the ticks modulo TicksPerSecond drops the fraction of a second and keeps
            // the Kind.
            s1 = s1.AddTicks(-(s1.Ticks % TimeSpan.TicksPerSecond));
            s2 = s2.AddTicks(-(s2.Ticks % TimeSpan.TicksPerSecond));
            return s1 <= s2; 
        }

        #endregion
    }
}
