using System.IO;

namespace ArcAir.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// A free name beside an existing file: "name(1).ext", "name(2).ext", … the first that does not exist.
        /// </summary>
        public static string GetNewFileName(string path)
        {
            string directory = Path.GetDirectoryName(path) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string newPath = path;
            for (int count = 1; File.Exists(newPath); count++)
            {
                newPath = Path.Combine(directory, name + "(" + count + ")" + extension);
            }
            return newPath;
        }
    }
}
