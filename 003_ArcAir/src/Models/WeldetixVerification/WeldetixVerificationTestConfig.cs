/*
 * Flags and durations for a verification test; since no JsonProperty attributes are set,
 * Newtonsoft uses the property names themselves as JSON keys.
 */
namespace ArcAir.Models.WeldetixVerification
{
    public class WeldetixVerificationTestConfig
    {
        public WeldetixVerificationTestConfig() { }

        public bool skipAllValidations { get; set; }
        public bool fScanValueRangValidation { get; set; }
        public bool conductivityValidation { get; set; }
        public bool permittivityValidation { get; set; }
        public bool testWithFScanlicense { get; set; }
        /// <summary>
        /// Absent keys leave the bools false and these ints 0.
        /// </summary>
        public int progressBarDurationWithFScanLicense { get; set; }
        public int progressBarDurationWithoutFScanLicense { get; set; }
        public bool returnCleaningRecommendedError { get; set; }
    }
}
