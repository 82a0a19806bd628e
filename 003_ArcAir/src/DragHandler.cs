/*
 * Receives CefSharp drag callbacks for one browser control. It forwards each non-null set of
 * draggable page regions as an array to that control's RegionsChangedCallback, and declines to
 * handle drag-enter.
 */
namespace ArcAir
{
    using System.Linq;

    using CefSharp;
    using CefSharp.Enums;

    public class DragHandler : IDragHandler
    {
        private readonly CustomChromiumWebBrowser _browser;

        public DragHandler(CustomChromiumWebBrowser browser)
        {
            _browser = browser;
        }

        public void OnDraggableRegionsChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, System.Collections.Generic.IList<DraggableRegion> regions)
        {
            if (regions != null)
            {
                _browser.RegionsChangedCallback(regions.ToArray());
            }
        }

        bool IDragHandler.OnDragEnter(IWebBrowser chromiumWebBrowser, CefSharp.IBrowser browser, CefSharp.IDragData dragData, DragOperationsMask mask)
        {
            // Returning false lets the browser's default drag-enter handling go ahead.
            return false;
        }
    }
}
