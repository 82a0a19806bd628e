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
    }
}
