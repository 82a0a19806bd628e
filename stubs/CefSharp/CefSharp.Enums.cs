// Stand-in for the CefSharp browser host, namespace CefSharp.Enums (a plain stand-in: no browser runs here).
using System;

namespace CefSharp.Enums
{
    /// <summary>The drag operations a drag allows; ArcAir only receives it.</summary>
    [Flags]
    public enum DragOperationsMask
    {
        None = 0,
    }
}
