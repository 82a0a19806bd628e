using System;
using Microsoft.Win32;

namespace ArcAir.Controls
{
    /// <summary>
    /// Folder selection dialog; the chosen folder is in ResultPath after ShowDialog returns true.
    /// </summary>
    public class FolderPicker
    {
        public string Title { get; set; }

        public string InputPath { get; set; }

        public string ResultPath { get; private set; }

        /// <summary>
        /// The dialog is owned by the active window of the program; owner is not used.
        /// </summary>
        public bool ShowDialog(IntPtr owner)
        {
            var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InputPath };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            ResultPath = dialog.FolderName;
            return true;
        }
    }
}
