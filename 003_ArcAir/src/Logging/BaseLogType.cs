namespace ArcAir.Logging
{
    /// <summary>
    /// Base of the log payloads that LoggingAdapter tags as service-encrypted.
    /// </summary>
    public abstract class BaseLogType
    {
    }
}
