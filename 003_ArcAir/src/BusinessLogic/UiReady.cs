/*
 * Tells the main window to display itself once the UI reports ready.
 */
using CefSharp;

namespace ArcAir.BusinessLogic
{
	public class UiReady
	{
		private readonly MainWindow window;

		public UiReady(MainWindow window)
		{
			this.window = window;
		}

		public void OnUiReady()
		{
			window.Display();
		}
	}
}
