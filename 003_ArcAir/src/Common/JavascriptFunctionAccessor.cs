namespace ArcAir.Common
{
    /// <summary>
    /// Scripts the window runs in the page when it closes; the page defines these functions.
    /// </summary>
    public static class JavascriptFunctionAccessor
    {
        /// <summary>
        /// Commits the page's pending table data; the page then calls AppShutdown.CloseApplication().
        /// </summary>
        public const string GetCookieHandlerTableDataHandlerCommitFunction = "cookieHandler.tableDataHandler.commit();";

        /// <summary>
        /// Ends the program without committing, after a database error.
        /// </summary>
        public const string ExitProcess = "exitProcess();";
    }
}
