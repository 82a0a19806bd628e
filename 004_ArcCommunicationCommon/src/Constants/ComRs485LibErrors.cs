namespace Arc.Communication.Common.Constants
{
    /// <summary>
    /// Result codes of the RS-485 library.
    /// </summary>
    public static class ComRs485LibErrors
    {
        public const int SUCCESS = 0;
    }
}
