namespace ArcAir.Common
{
    /// <summary>
    /// The scheme under which the page's folder "Web" is served (address "cefsharp:///index/index.html").
    /// </summary>
    public static class CefSharpSchemeHandlerFactory
    {
        public const string SchemeName = "cefsharp";

        public const string DefaultPage = "index.html";
    }
}
