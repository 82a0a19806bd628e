/*
 * Collects the log texts of a firmware update as constants, so each step is logged with the same
 * wording wherever it happens. Names starting with Error mark failures, and names starting with
 * Step mark progress.
 */
namespace Arc.Communication.Common
{
    /// <summary>
    /// Log texts of the BLE firmware update steps.
    /// </summary>
    public static class LoggerStrings
    {
        public const string ErrorFwUpdateStartedWhileDeviceNotReady = "Firmware update started while the device is not ready (already connected).";
        public const string StepFwUpdateManualSudUpdateInProgress = "Firmware update: manual update in progress.";
        public const string StepFwUpdateSodUpdateInProgress = "Firmware update: update in progress.";
        /// <summary>
        /// The two layout texts tell the Andro and Zeus sensor layouts apart. The caller decides
        /// which one is logged.
        /// </summary>
        public const string StepFwUpdateSensorLayoutAndro = "Firmware update: sensor layout Andro.";
        public const string StepFwUpdateSensorLayoutZeus = "Firmware update: sensor layout Zeus.";
        public const string StepFwUpdatePackageValidationComplete = "Firmware update: package validation complete.";
        public const string StepFwUpdateSetupProgressCallback = "Firmware update: progress callback set up.";
        public const string ErrorFwUpdateCrcAtomicTimeout = "Firmware update: CRC check timed out.";
        public const string StepFwUpdateSovProgressCallback = "Firmware update: progress.";
    }
}
