// Stand-in for the CefSharp browser host, namespace CefSharp.SchemeHandler (a plain stand-in: no browser runs here).
using System.IO;

namespace CefSharp.SchemeHandler
{
    /// <summary>
    /// Would serve the files of a folder under a scheme. No browser asks for a page here, so the
    /// arguments are taken and not used.
    /// </summary>
    public class FolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public FolderSchemeHandlerFactory(string rootFolder, string schemeName = null, string hostName = null, string defaultPage = "index.html", FileShare resourceFileShare = FileShare.Read)
        {
        }
    }
}
