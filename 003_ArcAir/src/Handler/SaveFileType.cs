/*
 * Extensions and file dialog filters for configuration files; each filter is a label and a pattern
 * separated by "|", the form Tools.GetFileOrFolderPath hands to the dialog.
 */
namespace ArcAir.Handler
{
    /// <summary>
    /// File dialog filters and extensions of the configuration files.
    /// </summary>
    public static class SaveFileType
    {
        public const string ExtCsv = ".csv";

        public const string ExtConfigDataBlock = ".cdb";

        public const string ExtSensorDataBlock = ".sdb";

        /// <summary>
        /// Holds the same three extensions that AllConfig's pattern lists.
        /// </summary>
        public static readonly string[] ExtConfig = { ExtCsv, ExtConfigDataBlock, ExtSensorDataBlock };

        public const string AllConfig = "Configuration files (*.csv;*.cdb;*.sdb)|*.csv;*.cdb;*.sdb";

        public const string WirelessConverterConfig = "Wireless converter configuration (*.cdb)|*.cdb";

        public const string WirelessAdapterConfig = "Wireless adapter configuration (*.cdb)|*.cdb";
    }
}
