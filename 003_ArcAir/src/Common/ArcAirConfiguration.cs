namespace ArcAir.Common
{
    /// <summary>
    /// Keys of the working-folder settings file.
    /// </summary>
    public static class ArcAirConfiguration
    {
        /// <summary>
        /// Comma-separated template paths, most recent first, at most five.
        /// </summary>
        public const string KeyDatabasePaths = "DatabasePaths";
    }
}
