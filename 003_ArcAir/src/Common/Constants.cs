using System.IO;

namespace ArcAir.Common
{
    /// <summary>
    /// Fixed texts of the program: file name parts, patterns and log formats.
    /// </summary>
    public static class Constants
    {
        public static readonly string FilePathSep = Path.DirectorySeparatorChar.ToString();

        public const string CsvSuffix = ".csv";

        public const string LogExceptionSaveDatabasePathsFailed = "Saving the database paths {0} failed.";

        public const string LogExceptionAddDatabaseFailed = "Adding a database failed.";

        /// <summary>
        /// A full path without the characters Windows does not allow in paths.
        /// </summary>
        public const string DatabasePathRegex = @"^[^<>""|?*]+$";

        /// <summary>
        /// A file name without the characters Windows does not allow in file names.
        /// </summary>
        public const string DatabaseNameRegex = @"^[^\\/:<>""|?*]+$";

        /// <summary>
        /// A number in brackets, brackets included, e.g. "(3)".
        /// </summary>
        public const string NumberOnlyRegex = @"\(\d+\)";

        public const string NumberInBracketsRegex = @"\(\d+\)";
    }
}
