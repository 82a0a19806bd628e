namespace ArcAir.CefJsObjects
{
    /// <summary>
    /// Bound to the page as "CryptoService". Nothing in the repo calls a member of it beyond this
    /// constructor; its members belong to the page, which is not in the repo.
    /// </summary>
    public class CefCrypto
    {
    }
}
