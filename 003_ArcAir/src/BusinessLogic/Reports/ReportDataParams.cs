/*
 * Groups a database connection, one Validation and its ValidationData list into a single object.
 * The constructor stores the references as given, and the public fields can be reassigned later.
 */
namespace ArcAir.BusinessLogic.Reports
{
    using System.Collections.Generic;
    using ArcAir.BusinessLogic.Reports.Models;
    using ArcAir.DatabaseLayer;
    using Quasavel.GMP.ARCLink.ArcFileHandler;

    public class ReportDataParams
    {
        public List<ValidationData> ValidationDataList;
        public Validation Validation;
        public DatabaseConnection DbConnection;
        
        public ReportDataParams(DatabaseConnection dbConnection, Validation validation, List<ValidationData> validationDataList)
        {
            DbConnection = dbConnection;
            Validation = validation;
            ValidationDataList = validationDataList;
        }
    }
}
