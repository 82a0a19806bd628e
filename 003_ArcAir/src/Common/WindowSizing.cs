using System;
using System.Windows;

namespace ArcAir.Common
{
    public static class WindowSizing
    {
        /// <summary>
        /// Brings a window that is larger than the work area of the screen back into it, so a size
        /// saved on a larger screen does not leave it partly off screen.
        /// </summary>
        public static void WindowInitialized(Window window)
        {
            Rect workArea = SystemParameters.WorkArea;
            window.Width = Math.Min(window.Width, workArea.Width);
            window.Height = Math.Min(window.Height, workArea.Height);
            window.Left = Math.Max(workArea.Left, Math.Min(window.Left, workArea.Right - window.Width));
            window.Top = Math.Max(workArea.Top, Math.Min(window.Top, workArea.Bottom - window.Height));
        }
    }
}
