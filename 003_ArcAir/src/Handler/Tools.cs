using Microsoft.Win32;

namespace ArcAir.Handler
{
    public static class Tools
    {
        /// <summary>
        /// Shows a save dialog when saveFileType is an extension (".xyz"), otherwise an open dialog,
        /// both with the given filter. Returns the chosen path, or "" when cancelled.
        /// </summary>
        public static string GetFileOrFolderPath(string saveFileType, string fileTypeFilter)
        {
            FileDialog dialog = saveFileType != null && saveFileType.StartsWith(".")
                ? new SaveFileDialog { DefaultExt = saveFileType, AddExtension = true }
                : new OpenFileDialog();
            dialog.Filter = fileTypeFilter;

            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }
    }
}
