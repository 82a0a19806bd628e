// Stand-in for the Windows API Code Pack dialogs (Microsoft.WindowsAPICodePack.Dialogs), handing on to
// WPF's dialogs Microsoft.Win32.OpenFolderDialog, OpenFileDialog and SaveFileDialog.
// Only the members ArcAir's DatabaseService uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>A file-type filter: a display name and a list of extensions ("*.sqlite", "sqlite", "a;b").</summary>
    public class CommonFileDialogFilter
    {
        private readonly string displayName;
        private readonly string[] patterns;

        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            this.displayName = displayName ?? string.Empty;
            patterns = (extensionList ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim())
                .Where(e => e.Length > 0)
                .Select(e => e.StartsWith("*", StringComparison.Ordinal) ? e : "*." + e.TrimStart('.'))
                .ToArray();
        }

        /// <summary>The filter in WPF's "name|pattern;pattern" form.</summary>
        internal string ToWpfFilter()
        {
            return displayName + "|" + string.Join(";", patterns);
        }

        internal static string ToWpfFilter(IEnumerable<CommonFileDialogFilter> filters)
        {
            return string.Join("|", filters.Select(f => f.ToWpfFilter()));
        }
    }

    /// <summary>Picks a file (WPF OpenFileDialog) or, with <see cref="IsFolderPicker"/>, a folder (WPF OpenFolderDialog).</summary>
    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The file or folder picked by the last <see cref="ShowDialog"/> that returned Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                var folderDialog = new OpenFolderDialog();
                if (folderDialog.ShowDialog() == true)
                {
                    FileName = folderDialog.FolderName;
                    return CommonFileDialogResult.Ok;
                }

                return CommonFileDialogResult.Cancel;
            }

            var fileDialog = new OpenFileDialog { Filter = CommonFileDialogFilter.ToWpfFilter(Filters) };
            if (fileDialog.ShowDialog() == true)
            {
                FileName = fileDialog.FileName;
                return CommonFileDialogResult.Ok;
            }

            return CommonFileDialogResult.Cancel;
        }
    }

    /// <summary>Picks a file name to save to (WPF SaveFileDialog).</summary>
    public class CommonSaveFileDialog
    {
        public bool AlwaysAppendDefaultExtension { get; set; }

        /// <summary>The extension without a dot, e.g. "sqlite".</summary>
        public string DefaultExtension { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The file picked by the last <see cref="ShowDialog"/> that returned Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var saveDialog = new SaveFileDialog
            {
                Filter = CommonFileDialogFilter.ToWpfFilter(Filters),
                DefaultExt = DefaultExtension ?? string.Empty,
                AddExtension = AlwaysAppendDefaultExtension,
            };

            if (saveDialog.ShowDialog() == true)
            {
                FileName = saveDialog.FileName;
                return CommonFileDialogResult.Ok;
            }

            return CommonFileDialogResult.Cancel;
        }
    }
}
