namespace ArcAir.BusinessLogic.Reports
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Validation = ArcAir.BusinessLogic.Reports.Models.Validation;

    /// <summary>
    /// Prints or previews reports: the same document ReportPrint builds, shown in a DocumentViewer or
    /// sent to the printer the print dialog picks.
    /// </summary>
    public class WindowReportView : Window
    {
        public WindowReportView()
        {
            Title = "ArcAir report";
            Width = 900;
            Height = 1000;
        }

        /// <summary>
        /// Prints before returning; nothing is printed if the dialog is cancelled.
        /// </summary>
        public void SetPrintDocument(List<Validation> validationList)
        {
            var document = CreateDocument(validationList);
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintDocument(document.DocumentPaginator, Title);
            }
        }

        public bool SetPreviewDocument(List<Validation> validationList)
        {
            Content = new DocumentViewer { Document = CreateDocument(validationList) };
            Show();
            return true;
        }

        private static FixedDocumentSequence CreateDocument(List<Validation> validationList)
        {
            var filled = ReportPrint.FillValidations(ReportPrint.Connection, validationList);
            return XpsFunctions.Instance.CreateXpsDocument(filled).GetFixedDocumentSequence();
        }
    }
}
