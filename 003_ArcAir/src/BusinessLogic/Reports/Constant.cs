namespace ArcAir.BusinessLogic.Reports
{
    /// <summary>
    /// The markup of the report templates (Reports/Templates, XAML FixedDocuments) that XpsFunctions
    /// fills. A field is a DrawingBrush in a FixedPage's resources whose ValueAttribute holds
    /// "{=Path}": a Validation property ("SensorID"), an element of a string array ("SensorData[3]")
    /// or a property of a property ("Props.CompanyName"); the page's TextBlocks bind to it. A
    /// ViewPortAttribute "{=Flag}" becomes Wrap/NoWrap (opacity 1/0) by a bool property. User-list and
    /// audit-trail rows are TextBoxes added to the FixedPage named DynamicPageName, with their column
    /// and row in Grid.Column/Grid.Row.
    /// </summary>
    public static class Constant
    {
        public const string DynamicPageNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public const string ValueAttribute = "AutomationProperties.Name";
        public const string ViewPortAttribute = "Opacity";
        public const string RenderAtScale = "AutomationProperties.HelpText";
        public const string AttributeText = "Text";
        public const string AttributeGridColumn = "Grid.Column";
        public const string AttributeGridRow = "Grid.Row";
        public const string AttributeMargin = "Margin";
        public const string AttributeBorderBrush = "BorderBrush";
        public const string AttributeBorderThickness = "BorderThickness";
        public const string AttributeWrap = "TextWrapping";
        public const string DataVirtualizationAttribute = "VirtualizingPanel.IsVirtualizing";

        public const string Wrap = "1";
        public const string NoWrap = "0";
        public const string TextWrapValue = "Wrap";
        public const string MultiLine = "Wrap";
        public const string MultiLineOn = "On";
        public const string False = "False";
        public const string MarginNumber5 = "5";
        public const string BorderBrushNumber = "Black";
        public const string BorderThicknessNumber = "0";
        public const string Active = "Active";
        public const string Valid = "Valid";
        public const string Invalid = "Invalid";
        public const string NotAvailable = ReportHelper.MissingRegisterDisplay;

        public const string XmlShashNode = "0";
        public const string SecondColumn = "1";
        public const string ThirdColumn = "2";
        public const string FourthColumn = "3";
        public const string FifthColumn = "4";
        public const string SixthColumn = "5";
        public const string SeventhColumn = "6";
        public const string EighthColumn = "7";

        public const string MarkupExtensionStart = "{=";
        public const string MarkupFullSchema = @"(?<=\{=)[^}]*(?=\})";
        public const string MarkupSpaceId = ".";
        public const string MarkupSpaceIndex = @"(?<=\[)\d+(?=\])";
        public const string MarkupSpaceNameProperty = @"^\w+(?=\[)";
        public const string MarkupTableExtensionStart = "[";
        public const string MarkupExtensionMultiline = "~";
        public const string FirstMarkInValueHtml = "^<[^>]*>";
        public const string FirstMarkValueHtml = "^<[^>]*>";
        public const string LastMarkInValueHtml = "</[^>]*>$";

        public const string DynamicPageName = "DynamicPage";
        public const string DynamicPageTwoName = "DynamicPageTwo";
        public const string DynamicPagesNodeName = "DynamicPages";
        public const string Logo4WifrBase64Name = "Logo4Wifr";
        public const string Logo4WifrHrBase64Name = "Logo4WifrHr";

        public const string NewLineSeparator = "\n";
        public const string LineSeparator = "\n";
        public const string LengthSeparator = "\r\n";

        public const string MessageMissingXmlType = "This report type has no dynamic pages.";
    }
}
