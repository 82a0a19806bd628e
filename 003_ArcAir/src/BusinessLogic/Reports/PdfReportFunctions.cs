/*
 * Handles report requests whose inputs and results are JSON strings. CreatePdfReports names the
 * output after the selected reports, writes an XPS document for them, converts it with
 * PdfSharp.Xps and saves a permission-restricted PDF in the default export folder. PrintReports
 * and PreviewReport pass loaded validations to a WindowReportView, and the unit-map calls pass
 * straight through to the database connection. Window and document work runs inside
 * Application.Current.Dispatcher.Invoke, and each result flag is set only at the end of that
 * delegate, so the flag stays false when there is no dispatcher.
 */
namespace ArcAir.BusinessLogic.Reports
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;
    using ArcAir.BusinessLogic.Reports.Models;
    using ArcAir.DatabaseLayer;
    using ArcAir.Logging;
    using Arc.Common.Interfaces;
    using Newtonsoft.Json;
    using PdfSharp;
    using PdfSharp.Pdf;
    using PdfSharp.Pdf.Security;
    using PdfSharp.Xps;

    public class PdfReportFunctions
    {
        private DatabaseConnection connection;

        /// <summary>
        ///     Support a maximum file name string (length) of 255 characters.
        /// </summary>
        public const int MaximumFileNameWithoutExtension = 255;

        private WindowReportView window;

        private readonly ILoggingAdapter myLog;


        public PdfReportFunctions(DatabaseConnection connection)
        {
            myLog = LoggingFactory.Instance.GetLoggingAdapter(GetType());
            Connection = connection;
        }

        public DatabaseConnection Connection
        {
            get => connection;
            // The chained assignment also stores the value in ReportPrint.Connection, so
            // ReportPrint holds the same connection as this class; the constructor goes through
            // this setter too.
            set => connection = Reports.ReportPrint.Connection = value;
        }

        /// <summary>
        /// Takes a JSON array of report id strings and returns "true" once the PDF is saved. The
        /// XPS and the PDF share one base path, so the XPS file is written first, beside the PDF.
        /// </summary>
        public string CreatePdfReports(string reportIdsJson)
        {
            // Initialize
            var generatedPdf = false;
            var folderPath = Connection.GetDefaultExportPath();
            var reportIds = JsonConvert.DeserializeObject<List<string>>(reportIdsJson);

            var reports = Connection.LoadReports();
            // Ids are matched as strings against report.Id.ToString(), so an id missing from the
            // loaded reports adds nothing to the name.
            var fileNameMap = CreateFileNameMap(reports, reportIds);
            var filePath = CreateFilePath(folderPath, fileNameMap);

            const string ReportFormatPDF = ".pdf";
            const string ReportFormatXPS = ".xps";

            var pdfFile = filePath + ReportFormatPDF;
            var xpsFile = filePath + ReportFormatXPS;

            // Invoke is synchronous, so generatedPdf is read only after the delegate has finished;
            // an exception inside the delegate reaches the caller instead of returning false.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                CreateXpsReport(Reports.ReportPrint.CreateXpsDocument(reportIds), xpsFile);

                PdfSharp.Xps.XpsModel.XpsDocument xpsDocument;
                PdfDocument document;

                // The package stays open during conversion, since the parsed XpsDocument reads
                // its parts from the package.
                using (var package = System.IO.Packaging.Package.Open(xpsFile, FileMode.Open, FileAccess.Read))
                {
                    xpsDocument =
                        PdfSharp.Xps.XpsModel.XpsDocument.Open(package,
                            PdfSharp.Xps.XpsModel.XpsConformance
                                .Strict); // Use "PdfSharp.Xps.XpsModel.XpsConformance.Loose" to avoid conformance checking.

                    document = XpsConverter.Convert(xpsDocument, "", 0);
                }

                // Creator, subject and title are blanked, so the creation time is the only
                // document information that is set.
                document.Info.CreationDate = DateTime.Now;
                document.Info.Creator = "";
                document.Info.Subject = "";
                document.Info.Title = "";

                // Permissions are set before Save so that they apply to the saved file.
                ChangeSecuritySettings(document);
                document.Save(pdfFile);

                generatedPdf = true;
            });

            return JsonConvert.SerializeObject(generatedPdf);
        }

        /// <summary>
        /// Deletes any earlier file at the path so the package starts fresh, writes the fixed
        /// document sequence if there is one, and closes the package, which the caller then reopens
        /// for reading.
        /// </summary>
        private void CreateXpsReport(XpsDocument xpsDocument, string xpsFile)
        {
            if (File.Exists(xpsFile))
            {
                File.Delete(xpsFile);
            }

            var openXpsDocument = new XpsDocument(xpsFile, FileAccess.ReadWrite);
            var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(openXpsDocument);

            var fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();

            if (fixedDocumentSequence == null)
            {
                myLog.Debug("fixedDocumentSequence is null", new object[0]);
            }
            else
            {
                xpsDocumentWriter.Write(fixedDocumentSequence);
            }

            openXpsDocument.Close();
        }

        /// <summary>
        /// Walks the loaded reports rather than the id list, so the name parts follow the order of
        /// the reports; a report id that appears twice in reports makes Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, string> CreateFileNameMap(List<Report> reports, List<string> reportIds)
        {
            var filenameMap = new Dictionary<string, string>();

            reports.ForEach(report =>
            {
                if (reportIds.Contains(report.Id.ToString()))
                {
                    var reportType = GetReportType(report.ReportType);

                    filenameMap.Add(report.Id.ToString(), reportType);
                }
            });

            return filenameMap;
        }

        /// <summary>
        /// Turns a numeric report type into a name part; any code not listed, including 0, gives
        /// "UnknownReportType".
        /// </summary>
        private string GetReportType(int reportType)
        {
            switch (reportType)
            {
                case 1:
                    return "PrimingTest";
                case 2:
                    return "AdjustmentValidation";
                case 3:
                    return "PipettingReport";
                case 4:
                    return "LiquidClass";
                case 5:
                    return "NeedleOffsetCheck";
                case 6:
                    return "SelfVerification";
                case 7:
                    return "PipetSpeedTest";
                case 8:
                    return "TipOffsetReport";
                case 9:
                    return "OfflineCorrelation";
                case 10:
                    return "InstrumentVibrationTest";
                case 160:
                    return "PredictiveMonitoring";
                case 161:
                    return "RealTimeMonitoring";
                case 162:
                    return "DropDetection";
                case 165:
                    return "PipetSpeedHistory";
                case 194:
                    return "LiquidClassMigrated";
                default:
                    return "UnknownReportType";
            }
        }

        /// <summary>
        /// Allows printing, annotations and form filling, but not modifying, assembling or
        /// extracting content.
        /// </summary>
        private static void ChangeSecuritySettings(PdfDocument document)
        {
            var securitySettings = document.SecuritySettings;

            securitySettings.PermitAnnotations = true;
            securitySettings.PermitAssembleDocument = false;
            securitySettings.PermitExtractContent = false;
            securitySettings.PermitFormsFill = true;
            securitySettings.PermitModifyDocument = false;
            securitySettings.PermitFullQualityPrint = true;
            securitySettings.PermitPrint = true;
        }

        /// <summary>
        /// Name parts are joined with no separator: report 12 of type 1 and report 15 of type 3
        /// give "PrimingTest_12PipettingReport_15". An offline correlation report uses the current
        /// time in place of its id.
        /// </summary>
        private string CreateFilePath(string folderName, Dictionary<string, string> fileNameMap)
        {
            var fileName = string.Empty;

            foreach (var keyPair in fileNameMap)
            {
                var reportType = keyPair.Value;

                var reportId = keyPair.Key;

                if (reportType == "OfflineCorrelation")
                {
                    var timestampString = FormatDateTime(DateTime.Now);
                    fileName += reportType + "_" + timestampString;
                }
                else
                {
                    fileName += reportType + "_" + reportId;
                }
            }

            // An empty map leaves fileName empty, so the path is the folder itself and the
            // extensions are appended to it.
            var filePath = Path.Combine(folderName, fileName);

            // The limit applies to the whole path, folder included: a 300-character path is cut to
            // 255 characters, and ".pdf" or ".xps" is appended afterwards, giving 259.
            if (filePath.Length >= MaximumFileNameWithoutExtension)
            {
                filePath = filePath.Substring(0, MaximumFileNameWithoutExtension);
            }

            return filePath;
        }

        /// <summary>
        /// Builds yyyy-MM-dd_HH-mm-ss by padding each field to two digits, so hour 7 becomes "07";
        /// hyphens take the place of colons, which Windows does not allow in file names.
        /// </summary>
        private static string FormatDateTime(DateTime executionDate)
        {
            var mm = executionDate.Month.ToString().PadLeft(2, '0');
            var hh = executionDate.Hour.ToString().PadLeft(2, '0');
            var dd = executionDate.Day.ToString().PadLeft(2, '0');
            var min = executionDate.Minute.ToString().PadLeft(2, '0');
            var ss = executionDate.Second.ToString().PadLeft(2, '0');
            return executionDate.Year + "-" + mm + "-" + dd + "_" + hh + "-" + min + "-" + ss;
        }

        /// <summary>
        /// Loads the validations for the ids, lets a temporary WindowReportView print them and then
        /// closes it; returns "true" once the delegate has run.
        /// </summary>
        public string PrintReports(string reportIdsJson)
        {
            var reportIds = JsonConvert.DeserializeObject<List<string>>(reportIdsJson);

           bool printMessage = false;

            var validationList = Connection.LoadValidationList(reportIds);

            Application.Current.Dispatcher?.Invoke(() =>
            {
                var printWindow = new WindowReportView();
                printWindow.SetPrintDocument(validationList);
                printWindow.Close();

                printMessage = true;
            });

            return JsonConvert.SerializeObject(printMessage);
        }

        /// <summary>
        /// Unlike printing, the window is kept in the window field and left open, and the returned
        /// flag is whatever SetPreviewDocument reports.
        /// </summary>
        public string PreviewReport(string reportId)
        {
            var validationList = Connection.LoadValidationList(new List<string> {reportId});

            var isSuccess = false;

            Application.Current.Dispatcher?.Invoke(() =>
            {
                window = new WindowReportView();
                isSuccess = window.SetPreviewDocument(validationList);
            });

            return JsonConvert.SerializeObject(isSuccess);
        }

        public string LoadReportUnitMaps(string reportIdsJson)
        {
            var reportIds = JsonConvert.DeserializeObject<List<string>>(reportIdsJson);

            var reportUnitMaps = Connection.LoadReportUnitMaps(reportIds);

            return JsonConvert.SerializeObject(reportUnitMaps);
        }

        /// <summary>
        /// Goes from JSON to a ReportUnitMap list and back; the connection's save result is
        /// returned serialized.
        /// </summary>
        public string SaveReportUnitMaps(string reportUnitMapsJson)
        {
            var reportUnitMaps = JsonConvert.DeserializeObject<List<ReportUnitMap>>(reportUnitMapsJson);

            var result = Connection.SaveReportUnitMaps(reportUnitMaps);

            return JsonConvert.SerializeObject(result);
        }
    }
}
