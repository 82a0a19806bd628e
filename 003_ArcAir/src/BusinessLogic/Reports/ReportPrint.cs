namespace ArcAir.BusinessLogic.Reports
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Xps.Packaging;
    using ArcAir.BusinessLogic.Reports.Models;
    using ArcAir.DatabaseLayer;
    using Newtonsoft.Json;

    /// <summary>
    /// Builds the document of stored reports: loads their register data, the report settings and the
    /// sensors' unit maps, fills each validation and renders the templates.
    /// </summary>
    public static class ReportPrint
    {
        /// <summary>
        /// The connection of the bound PdfReportFunctions, which sets it.
        /// </summary>
        public static DatabaseConnection Connection { get; set; }

        public static XpsDocument CreateXpsDocument(List<string> reportIds)
        {
            return XpsFunctions.Instance.CreateXpsDocument(FillValidations(Connection, Connection.LoadValidationList(reportIds)));
        }

        /// <summary>
        /// A sensor's saved unit map takes the place of the map stored with the report.
        /// </summary>
        public static List<Validation> FillValidations(DatabaseConnection connection, List<Validation> validations)
        {
            var settings = connection.LoadReportSettings();
            var unitMaps = connection.LoadReportUnitMaps(validations.Select(v => v.ReportId.ToString()).ToList());
            foreach (var validation in validations)
            {
                validation.Props = settings;
                var unitMap = unitMaps.FirstOrDefault(map => map.SensorId == validation.SensorID)?.UnitMap;
                if (!string.IsNullOrEmpty(unitMap))
                {
                    validation.UnitMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(unitMap);
                }

                ReportFunctions.Instance.FillReportData(new ReportDataParams(connection, validation, connection.LoadValidationData(validation.ReportId)));
            }

            return validations;
        }
    }
}
