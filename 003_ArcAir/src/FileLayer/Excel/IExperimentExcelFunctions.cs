using ArcAir.Models;
using CefSharp;

namespace ArcAir.FileLayer.Excel
{
    /// <summary>
    /// The Excel export of an experiment, as ExperimentQuery uses it.
    /// </summary>
    public interface IExperimentExcelFunctions
    {
        string[] WriteToExcel(ExperimentDataForExport allData, IJavascriptCallback progressCallback);
    }
}
