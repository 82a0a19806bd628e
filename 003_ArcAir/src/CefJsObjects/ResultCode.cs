namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Result of reading the page's JSON input; Success must stay 0, the value of CommunicationError.OK.
    /// </summary>
    public enum ResultCode
    {
        Success = 0,
        InvalidData = 135
    }
}
