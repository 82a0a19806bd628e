namespace ArcAir.BusinessLogic.Reports
{
    /// <summary>
    /// Statuses of an offline correlation point; OfflineCorrelationReportHelper maps status bits to
    /// them and them to display keys.
    /// </summary>
    public enum OfflineCorrelationStatus
    {
        TEMPERATURE_TOO_HIGH,
        TEMPERATURE_TOO_LOW,
        DRIFT_TEMPERATURE,
        INVALID_INPUT_VALUE,
        ABSORPTION_TOO_LOW,
        OFFLINE_CORRELATION_ACTIVE,
        OFFLINE_CORRELATION_INACTIVE,
        OFFLINE_CORRELATION_INITIALIZED,
        OFFLINE_CORRELATION_ASSIGNED,
        OFFLINE_CORRELATION_UNKNOWN_STATUS,
        OFFLINE_CORRELATION_STATUS_INACTIVE,
        OFFLINE_CORRELATION_STATUS_ASSIGNED,
        OFFLINE_CORRELATION_STATUS_INITIALIZED,
        OFFLINE_CORRELATION_STATUS_ACTIVE,
        OFFLINE_CORRELATION_STATUS_FAILED,
    }
}
